/// <summary>
/// Layer masks: terrain is layer 8, walls layer 9.
/// </summary>
public static class LayerLibrary
{
    public static int terrainLayer = 1 << 8;
    public static int wallLayer = 1 << 9;
}
