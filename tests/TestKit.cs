using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Input a test sets by hand: the unit reads the fields each frame.
/// </summary>
public class Pad : InputSource
{
    public override void UpdateInput() { }
}

public static class Kit
{
    /// <summary>
    /// A fresh arena with every prefab registered.
    /// </summary>
    public static void Fresh()
    {
        EngineLoop.Reset();
        Scene.Build();
    }

    /// <summary>
    /// A loaded fighter driven by a Pad instead of its AI.
    /// </summary>
    public static Pad Drive(ActionUnit unit)
    {
        Pad pad = new Pad { aimDirection = Vector3.forward };
        Scene.Set(unit, "defaultInput", pad);
        return pad;
    }

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 60f)
        {
            EngineLoop.RunFrame(1f / 60f);
        }
    }

    public static int Health(Unit unit)
    {
        return (int)Scene.Get(unit, "health");
    }
}
