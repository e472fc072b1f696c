/*
 * Supplies the position that range and direction checks measure from.
 */
using UnityEngine;

public interface IGet2DPosition
{
    Vector3 Get2DPosition();
}
