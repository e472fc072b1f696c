using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves every registered agent each frame: all detect their overlaps first, then each spaces,
/// moves by its velocity and is stopped by walls.
/// </summary>
public class CollisionManager : MonoBehaviour
{
    public static CollisionManager instance;

    private List<CollisionAgent> agents = new List<CollisionAgent>();

    private void Awake()
    {
        instance = this;
    }

    public void RegisterAgent(CollisionAgent agent)
    {
        agents.Add(agent);
    }

    public void UnregisterAgent(CollisionAgent agent)
    {
        agents.Remove(agent);
    }

    private void Update()
    {
        foreach (CollisionAgent agent in agents)
        {
            agent.DetectAgentCollisions();
        }
        foreach (CollisionAgent agent in agents)
        {
            agent.AgentCollisionSpacing();
            agent.MoveUsingVelocity();
            agent.ProcessWallCollision();
        }
    }
}
