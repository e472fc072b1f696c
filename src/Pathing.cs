using UnityEngine;

public static class Pathing
{
    /// <summary>
    /// Whether terrain lies under the whole straight path: sphere casts of the radius go down onto
    /// the terrain layer at points no more than one radius apart, as Unit.CheckForFall casts.
    /// </summary>
    public static bool DirectPathHasNoHoles(Vector3 from, Vector3 to, float radius)
    {
        int steps = Mathf.CeilToInt(Vector3.Distance(from, to) / radius);
        for (int i = 0; i <= steps; i++)
        {
            Vector3 point = steps == 0 ? from : from + (to - from) * ((float)i / steps);
            if (!Physics.SphereCast(new Ray(point + Vector3.up, Vector3.down), radius, 10f, LayerLibrary.terrainLayer))
            {
                return false;
            }
        }
        return true;
    }
}
