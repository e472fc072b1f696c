using UnityEngine;

public static class Pathing
{
    /// <summary>
    /// Whether terrain lies under the whole straight path: at points no more than one radius apart,
    /// the sphere that Unit.CheckForFall casts down onto the terrain layer finds it, so no point of
    /// the path starts a fall.
    /// </summary>
    public static bool DirectPathHasNoHoles(Vector3 from, Vector3 to, float radius)
    {
        int steps = Mathf.CeilToInt(Vector3.Distance(from, to) / radius);
        for (int i = 0; i <= steps; i++)
        {
            Vector3 point = steps == 0 ? from : from + (to - from) * ((float)i / steps);
            if (!Physics.SphereCast(new Ray(point + Vector3.up, Vector3.down), 0.25f, 10f, LayerLibrary.terrainLayer))
            {
                return false;
            }
        }
        return true;
    }
}
