/*
 * Moves a sphere-shaped actor and resolves its collisions without rigidbody physics. Velocity
 * decays linearly. Agents push each other apart by their overlap weighted by mass:
 * DetectAgentCollisions gathers the push and AgentCollisionSpacing applies it. Walls are handled
 * by sphere-casting from lastWallPos to the current position and pushing back out along the hit
 * normal or along single axes. Each wall pass resets lastWallPos to the corrected position, and
 * Teleport re-anchors it. OnMove fires after every correction.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollisionAgent
{
    public delegate void OnMoveDelegate();
    public delegate float GetSpeedDelegate();
    public const float deceleration = 40f;

    public Transform transform { get; private set; }
    public GetSpeedDelegate GetExpectedSpeed { get; private set; }
    public OnMoveDelegate OnMove;

    float mass = 1f;

    /// <summary>
    /// Buffer for the non-allocating overlap query; any overlaps past 15 are dropped.
    /// </summary>
    protected Collider[] col = new Collider[15];
    protected RaycastHit[] wallHits = new RaycastHit[15];
    protected Vector3[] finalWallNormals = new Vector3[15];
    /// <summary>
    /// Filled by GetAgentOverlap and fully drained by DetectAgentCollisions.
    /// </summary>
    Stack<CollisionAgent> currentOverlap = new Stack<CollisionAgent>();
    Stack<BoxCollider> wallOverlap = new Stack<BoxCollider>();
    Vector3 spacingDir = Vector3.zero;
    Vector3 velocity = Vector3.zero;

    public bool detectCollisions = true;

    SphereCollider C;
    Vector3 lastWallPos = Vector3.zero;

    public CollisionAgent(SphereCollider C, Transform parent, float mass, GetSpeedDelegate speedDelegate, OnMoveDelegate OnMove)
    {
        this.C = C;
        this.mass = mass;
        this.transform = parent;
        GetExpectedSpeed = speedDelegate;
        this.OnMove = OnMove;
    }

    public void Teleport(Vector3 newPos)
    {
        lastWallPos = newPos;
    }

    public float GetColliderRadius()
    {
        return (C.radius * transform.localScale.x);
    }

    public void GetAgentOverlap()
    {
        if (!detectCollisions)
        {
            return;
        }
        // The query sphere is centered half a unit above the transform, the same height as the
        // wall casts.
        int count = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up * .5f, GetColliderRadius(), col);
        for (int i = 0; i < count; ++i)
        {
            // Colliders without an IHaveCollisionAgent component produce null and are skipped.
            CollisionAgent a = col[i]?.GetComponent<IHaveCollisionAgent>()?.GetCollisionAgent();
            if (a != null && a != this && a.detectCollisions) // prevent self overlap
            {
                currentOverlap.Push(a);
            }
        }
    }

    /// <summary>
    /// Moves and decelerates along the current velocity.
    /// </summary>
    public void MoveUsingVelocity() 
    {
        transform.position += velocity * Time.deltaTime;
        // Speed drops by 40 per second and stops at zero. For example speed 10 with dt 0.1 moves 1
        // unit and leaves speed 6; speed 3 drops straight to 0.
        velocity = velocity.normalized * Mathf.Max(0f, velocity.magnitude - deceleration * Time.deltaTime);
    }

    public void AddVelocity(Vector3 newVelocity)
    {
        // Dividing by mass makes heavier agents react less to the same push.
        velocity += newVelocity / mass; 
    }

    /// <summary>
    /// Must run before AgentCollisionSpacing. Draining the stack here means each call starts fresh,
    /// and with detectCollisions off the push comes out zero.
    /// </summary>
    public void DetectAgentCollisions()
    {
        GetAgentOverlap();
        spacingDir = Vector3.zero;
        float maxMagnitude = 0f;
        while (currentOverlap.Count > 0)
        {
            CollisionAgent agent = currentOverlap.Pop();
            // The gap is halved because each agent of the pair moves half of it. Radii 0.5 and 0.5
            // at distance 0.6 give 0.2. massRatio is 1 for equal masses, and 2 when this mass is 1
            // and the other mass is 3, so the lighter agent moves more.
            float overlap = (GetColliderRadius() + agent.GetColliderRadius() - Vector3.Distance(transform.position, agent.transform.position)) / 2f;
            float massRatio = (mass + agent.mass) / mass / 2;
            // When two positions coincide, normalized returns zero, so that pair adds no push.
            Vector3 newSpaceDirection = (transform.position - agent.transform.position).normalized * overlap * massRatio;
            maxMagnitude = Mathf.Max(newSpaceDirection.magnitude, maxMagnitude);
            spacingDir += newSpaceDirection;
        }
    }

    public virtual void AgentCollisionSpacing()
    {
        // Only the horizontal part of the push is applied, so height is unchanged.
        transform.position += new Vector3(spacingDir.x, 0, spacingDir.z);
        OnMove();
    }

    Vector3 WallCastPos()
    {
        return lastWallPos + Vector3.up * .5f;
    }

    Vector3 GetWallDisplacement(RaycastHit hit, Vector3 position, float rad, Vector3 normal)
    {
        Vector3 diff = position - (normal * rad) - hit.point;
        // Example: with a normal of (1,0,0), x at 0.3, radius 0.5 and the hit at x 0, the dot
        // product is -0.2 and the result is -0.202 along x; subtracting it gives x 0.502, just
        // clear of the wall. The 1.01 factor adds a 1% margin.
        return normal * Mathf.Min(Vector3.Dot(normal, diff), -.01f) * 1.01f; // the -.01f is to prevent it from being trapped in the limbo of not hitting the collider
    }

    Vector3 GetFreeWallDisplacement(RaycastHit hit, Vector3 position, float rad)
    {
        return GetWallDisplacement(hit, position, rad, hit.normal);
    }

    Vector3 GetAxisBasedDisplacement(RaycastHit hit, Vector3 position, float rad, bool zAxis)
    {
        Vector3 dir;
        if (zAxis)
        {
            // The push uses only the sign of the normal on the chosen axis, or +1 when that
            // component is about zero; for example the normal (0.6,0,0.8) with zAxis gives
            // (0,0,1).
            dir = new Vector3(0, 0, Mathf.Abs(hit.normal.z) > .0001f ? Mathf.Sign(hit.normal.z) : 1f);
        }
        else
        {
            dir = new Vector3(Mathf.Abs(hit.normal.x) > .0001f ? Mathf.Sign(hit.normal.x) : 1f, 0, 0);
        }
        return GetWallDisplacement(hit, position, rad, dir);
    }

    void BothAxisDisplacement(RaycastHit hit, float rad, bool zAxis, out Vector3 displacement)
    {
        // Pushes along one axis, casts again from lastWallPos toward the corrected spot, and if
        // that path is still blocked adds a push on the other axis from the partly corrected
        // position.
        displacement = GetAxisBasedDisplacement(hit, transform.position, rad, zAxis); //first displacement
        Vector3 diff = transform.position - displacement - lastWallPos;
        if (Physics.SphereCast(WallCastPos(), rad, diff.normalized, out hit, diff.magnitude, LayerLibrary.wallLayer))
        { // There's still a wall
            Debug.DrawLine(hit.point, hit.point + Vector3.up * 2, new Color(0f, .75f, 0f));
            displacement += GetAxisBasedDisplacement(hit, transform.position - displacement, rad, !zAxis); //2nd displacement
        }
    }

    public void ProcessWallCollision()
    {
        if (!detectCollisions)
        {
            // With collisions off, the anchor follows the agent flattened to y 0, so turning
            // collisions back on casts only from the agent's recent spot.
            lastWallPos = new Vector3(transform.position.x, 0, transform.position.z);
            return;
        }
        Vector3 dir = transform.position - lastWallPos;
        float rad = transform.localScale.x / 2;
        RaycastHit hit;
        Vector3 dis = Vector3.zero;
        // On a miss, dis stays zero, but OnMove still fires and the anchor still advances.
        if (Physics.SphereCast(WallCastPos(), rad, dir.normalized, out hit, dir.magnitude, LayerLibrary.wallLayer))
        {
            dis = GetFreeWallDisplacement(hit, transform.position, rad);
            //So what if there's still a wall there?
            dir = transform.position - dis - lastWallPos;
            // This cast does not write to hit, so hit still refers to the first wall below.
            if (Physics.SphereCast(new Ray(WallCastPos(), dir.normalized), rad, dir.magnitude, LayerLibrary.wallLayer))
            {
                // A normal with no x or z part is an axis-aligned face; zAxis is true when x is
                // about zero, which means the normal points along z.
                if (Mathf.Abs(hit.normal.x) < .0001f || Mathf.Abs(hit.normal.z) < .0001f) // this means that it's okay to get rid of a wall
                {
                    //get rid of it on the affected axis
                    BothAxisDisplacement(hit, rad, Mathf.Abs(hit.normal.x) < .0001f, out dis);
                }
                else 
                {
                    // Any wall collider that reaches this point must be a BoxCollider, or the cast
                    // throws.
                    Bounds BC = ((BoxCollider)hit.collider).bounds;

                    //horizontal walls
                    if (lastWallPos.x <= BC.center.x + BC.size.x / 2 + rad && lastWallPos.x >= BC.center.x - BC.size.x / 2 - rad)
                    {
                        BothAxisDisplacement(hit, rad, true, out dis);
                    }
                    //virtical walls
                    else if (lastWallPos.z <= BC.center.z + BC.size.z / 2 + rad && lastWallPos.z >= BC.center.z - BC.size.z / 2 - rad)
                    {
                        BothAxisDisplacement(hit, rad, false, out dis);
                    }
                    else
                    {
                        // Corner case: push on z first, and if the path is still blocked, redo the
                        // push on x; that result replaces dis instead of adding to it.
                        BothAxisDisplacement(hit, rad, true, out dis);
                        dir = transform.position - dis - lastWallPos;
                        if (Physics.SphereCast(new Ray(WallCastPos(), dir.normalized), rad, dir.magnitude, LayerLibrary.wallLayer))
                        {
                            BothAxisDisplacement(hit, rad, false, out dis);
                        }
                    }
                }
            }
        }
        transform.position -= dis;
        OnMove();
        lastWallPos = transform.position;
    }

    public Vector3 ExpectedTravel(float time)
    {
        // Time is clamped to the stopping time. For example speed 20 stops after 0.5 s, so
        // ExpectedTravel(1) gives 20*0.5 - 40*0.25/2 = 5.
        time = Mathf.Min(time, velocity.magnitude / deceleration); // we need to only calculate the expected travel up until it has stopped
        return velocity.normalized * Mathf.Max(0, velocity.magnitude * time - deceleration * time * time / 2);
    }

    /// <summary>
    /// Only detectCollisions and velocity are reset; lastWallPos and spacingDir keep their values.
    /// </summary>
    public void ClearState()
    {
        detectCollisions = true; // reset
        velocity = Vector3.zero; // reset
    }
}

/// <summary>
/// GetAgentOverlap uses this to reach the agent behind a collider it finds.
/// </summary>
public interface IHaveCollisionAgent
{
    CollisionAgent GetCollisionAgent();
}
