using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A flat shape on the ground, placed at a position and facing.
/// </summary>
public interface ISearchArea
{
    /// <summary>
    /// Loaded, living units of every team whose collider circle overlaps the area.
    /// </summary>
    List<Unit> FindUnits(Vector3 position, Vector3 direction);

    /// <summary>
    /// Width and length of the splat that shows the area.
    /// </summary>
    Vector2 GetSplatSize();
}

public abstract class SearchArea : ISearchArea
{
    public List<Unit> FindUnits(Vector3 position, Vector3 direction)
    {
        Vector3 forward = new Vector3(direction.x, 0, direction.z).normalized;
        List<Unit> found = new List<Unit>();
        foreach (Unit unit in Object.FindObjectsOfType<Unit>())
        {
            Vector3 d = unit.transform.position - position;
            // Offset in the area's frame: x to the right of the facing, y along it.
            float x = d.x * forward.z - d.z * forward.x;
            float y = d.x * forward.x + d.z * forward.z;
            if (unit.LoadedForPlay && !unit.dead && Overlaps(x, y, unit.GetCollisionAgent().GetColliderRadius()))
            {
                found.Add(unit);
            }
        }
        return found;
    }

    /// <summary>
    /// Whether a circle of radius r at (x, y) in the area's frame overlaps the area.
    /// </summary>
    protected abstract bool Overlaps(float x, float y, float r);

    public abstract Vector2 GetSplatSize();
}

/// <summary>
/// Runs `length` along the facing from the middle of its near edge.
/// </summary>
public class RectangularSearchArea : SearchArea
{
    float width;
    float length;

    public RectangularSearchArea(float width, float length)
    {
        this.width = width;
        this.length = length;
    }

    protected override bool Overlaps(float x, float y, float r)
    {
        float dx = Mathf.Max(Mathf.Abs(x) - width / 2f, 0f);
        float dy = Mathf.Max(Mathf.Max(-y, y - length), 0f);
        return dx * dx + dy * dy <= r * r;
    }

    public override Vector2 GetSplatSize()
    {
        return new Vector2(width, length);
    }
}

/// <summary>
/// Apex at the position; angle is the full width in radians, centred on the facing.
/// </summary>
public class SectorSearchArea : SearchArea
{
    float radius;
    float angle;

    public SectorSearchArea(float radius, float angle)
    {
        this.radius = radius;
        this.angle = angle;
    }

    protected override bool Overlaps(float x, float y, float r)
    {
        float dist = Mathf.Sqrt(x * x + y * y);
        if (dist > radius + r)
        {
            return false;
        }
        float ex = Mathf.Sin(angle / 2f);
        float ey = Mathf.Cos(angle / 2f);
        if (y >= dist * ey)
        {
            return true;
        }
        // Outside the cone: distance to the nearer edge, a segment from the apex.
        x = Mathf.Abs(x);
        float t = Mathf.Clamp(x * ex + y * ey, 0f, radius);
        float px = x - t * ex;
        float py = y - t * ey;
        return px * px + py * py <= r * r;
    }

    public override Vector2 GetSplatSize()
    {
        return new Vector2(radius * 2f, radius * 2f);
    }
}

public class CircularSearchArea : SearchArea
{
    float radius;

    public CircularSearchArea(float radius)
    {
        this.radius = radius;
    }

    protected override bool Overlaps(float x, float y, float r)
    {
        return x * x + y * y <= (radius + r) * (radius + r);
    }

    public override Vector2 GetSplatSize()
    {
        return new Vector2(radius * 2f, radius * 2f);
    }
}
