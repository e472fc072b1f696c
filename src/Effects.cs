using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pulls its trigger on each hit (Impact) or once when the hitting ends (Finish), hit or not.
/// </summary>
public class TriggerEffect : ActionEffect
{
    public enum Type
    {
        Impact,
        Finish
    }

    Type type;
    ITrigger trigger;

    public TriggerEffect(Type type, ITrigger trigger)
    {
        this.type = type;
        this.trigger = trigger;
    }

    public override void Impact(EffectSource source, Unit target)
    {
        if (type == Type.Impact)
        {
            trigger.Trigger();
        }
    }

    public override void Finish(EffectSource source, List<Unit> targets)
    {
        if (type == Type.Finish)
        {
            trigger.Trigger();
        }
    }
}

public class HealEffect : ActionEffect
{
    int amount;

    public HealEffect(int amount)
    {
        this.amount = amount;
    }

    public override void Impact(EffectSource source, Unit target)
    {
        target.Heal(amount);
    }
}

/// <summary>
/// Stuns every fighter that was hit when the hitting ends.
/// </summary>
public class StunOnFinish : ActionEffect
{
    float time;

    public StunOnFinish(float time)
    {
        this.time = time;
    }

    public override void Finish(EffectSource source, List<Unit> targets)
    {
        foreach (Unit target in targets)
        {
            if (target is ActionUnit unit)
            {
                unit.Stun(time);
            }
        }
    }
}

/// <summary>
/// Draws each target onto the line through `to`'s position + offset (in `to`'s frame) that runs
/// along `from`'s facing, closing the sideways gap at strength x gap per second; motion along the
/// line (the pushes) is left alone.
/// </summary>
public class PersistentMagnetEffect : ActionEffect
{
    float strength;
    Transform from;
    Transform to;
    Vector3 offset;

    public PersistentMagnetEffect(float strength, Transform from, Transform to, Vector3 offset)
    {
        this.strength = strength;
        this.from = from;
        this.to = to;
        this.offset = offset;
    }

    public override void Persist(EffectSource source, Unit target)
    {
        Vector3 forward = Flat(Frame(from) * Vector3.forward).normalized;
        Vector3 gap = Flat(to.position + Frame(to) * offset - target.transform.position);
        gap -= forward * Vector3.Dot(gap, forward);
        target.transform.position += gap * Mathf.Min(1f, strength * Time.deltaTime);
    }

    public static Vector3 Flat(Vector3 v)
    {
        return new Vector3(v.x, 0f, v.z);
    }

    /// <summary>
    /// The transform's rotation; a unit's root does not turn, so for a unit, its pivots' facing.
    /// </summary>
    public static Quaternion Frame(Transform t)
    {
        Unit unit = t.GetComponent<Unit>();
        return unit != null && unit.pivotManager != null ? unit.pivotManager.GetRotation() : t.rotation;
    }
}

/// <summary>
/// Moves each target along localDirection, in relativeTo's frame, at speed units per second.
/// </summary>
public class PersistentPushEffect : ActionEffect
{
    float speed;
    Vector3 localDirection;
    Transform relativeTo;

    public PersistentPushEffect(float speed, Vector3 localDirection, Transform relativeTo)
    {
        this.speed = speed;
        this.localDirection = localDirection;
        this.relativeTo = relativeTo;
    }

    public override void Persist(EffectSource source, Unit target)
    {
        Vector3 direction = PersistentMagnetEffect.Frame(relativeTo) * localDirection;
        target.transform.position += PersistentMagnetEffect.Flat(direction) * speed * Time.deltaTime;
    }
}

/// <summary>
/// Moves each hit unit, on the ground, to the transform's position over `time` seconds.
/// </summary>
public class LerpToTransformEffect : ActionEffect
{
    Transform target;
    float time;
    Dictionary<Unit, Vector3> starts = new Dictionary<Unit, Vector3>();
    Dictionary<Unit, float> elapsed = new Dictionary<Unit, float>();

    public LerpToTransformEffect(Transform target, float time)
    {
        this.target = target;
        this.time = time;
    }

    public override void Impact(EffectSource source, Unit unit)
    {
        starts[unit] = unit.transform.position;
        elapsed[unit] = 0f;
    }

    public override void Persist(EffectSource source, Unit unit)
    {
        if (!starts.TryGetValue(unit, out Vector3 start))
        {
            return;
        }
        elapsed[unit] += Time.deltaTime;
        float k = time > 0f ? Mathf.Min(elapsed[unit] / time, 1f) : 1f;
        Vector3 end = new Vector3(target.position.x, start.y, target.position.z);
        unit.transform.position = start + (end - start) * k;
    }
}

/// <summary>
/// Per target, applies a when the condition holds at the hit, else b; Persist and Finish go to the
/// effect chosen for that target.
/// </summary>
public class ConditionalTargetEffect : ActionEffect
{
    ActionEffect a;
    ActionEffect b;
    System.Func<object, Unit, Vector3, Vector3, bool> condition;
    Dictionary<Unit, ActionEffect> chosen = new Dictionary<Unit, ActionEffect>();

    /// <summary>
    /// condition(source component, target, ability location, target location).
    /// </summary>
    public ConditionalTargetEffect(ActionEffect a, ActionEffect b, System.Func<object, Unit, Vector3, Vector3, bool> condition)
    {
        this.a = a;
        this.b = b;
        this.condition = condition;
    }

    public override void Impact(EffectSource source, Unit target)
    {
        chosen.Remove(target);
        Choose(source, target).Impact(source, target);
    }

    public override void Persist(EffectSource source, Unit target)
    {
        Choose(source, target).Persist(source, target);
    }

    public override void Finish(EffectSource source, List<Unit> targets)
    {
        List<Unit> aTargets = new List<Unit>();
        List<Unit> bTargets = new List<Unit>();
        foreach (Unit target in targets)
        {
            (Choose(source, target) == a ? aTargets : bTargets).Add(target);
        }
        a.Finish(source, aTargets);
        b.Finish(source, bTargets);
    }

    ActionEffect Choose(EffectSource source, Unit target)
    {
        if (!chosen.TryGetValue(target, out ActionEffect effect))
        {
            effect = condition(source.component, target, source.location, target.transform.position) ? a : b;
            chosen[target] = effect;
        }
        return effect;
    }
}
