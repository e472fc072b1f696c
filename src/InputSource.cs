using UnityEngine;

/// <summary>
/// What a unit reads each frame: where to walk, where to aim and which buttons are held.
/// </summary>
public abstract class InputSource
{
    /// <summary>
    /// Flat (y = 0), length 0 to 1.
    /// </summary>
    public Vector3 moveDirection;
    /// <summary>
    /// Flat and normalized; zero means keep the current facing.
    /// </summary>
    public Vector3 aimDirection;
    public bool primary;
    public bool secondary;

    /// <summary>
    /// Called by the unit once each frame, before it reads the fields.
    /// </summary>
    public abstract void UpdateInput();
}
