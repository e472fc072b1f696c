using UnityEngine;

/// <summary>
/// Layer masks: terrain is layer 8, walls layer 9.
/// </summary>
public static class LayerLibrary
{
    public static int terrainLayer = 1 << 8;
    public static int wallLayer = 1 << 9;
}

public interface IGet2DPosition
{
    Vector3 Get2DPosition();
}

/// <summary>
/// Marks what a hit can come from (an action or a missile), passed to Damage as the parryable.
/// </summary>
public interface IParryable
{
}
