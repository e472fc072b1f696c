using UnityEngine;

/// <summary>
/// Damages and pushes each unit it hits, then plays the hit visual on it.
/// </summary>
public class DamageEffect : ActionEffect
{
    /// <summary>
    /// Directional: along the source's direction; ActionFacing: along the casting action's
    /// caster's facing; Radial: away from the source's location.
    /// </summary>
    public enum PushType
    {
        Directional,
        ActionFacing,
        Radial
    }

    public enum DamageVisualType
    {
        None,
        Squish,
        Knockup
    }

    public struct Push
    {
        public float amount;
        public PushType type;

        public Push(float amount, PushType type = PushType.Directional)
        {
            this.amount = amount;
            this.type = type;
        }

        public static implicit operator Push(float amount)
        {
            return new Push(amount);
        }
    }

    Push push;
    int damage;
    DamageVisualType visualType;
    LoseScreen.TextInfo methodInfo;
    Action castingAction;

    public DamageEffect(Push push, int damage = 1, DamageVisualType visualType = DamageVisualType.None, bool showSplats = true, LoseScreen.TextInfo methodInfo = null)
    {
        this.push = push;
        this.damage = damage;
        this.visualType = visualType;
        this.methodInfo = methodInfo;
    }

    /// <summary>
    /// The action whose facing and kill text are used, for an effect carried by a missile.
    /// </summary>
    public void SetCastingAction(Action action)
    {
        castingAction = action;
    }

    public override void Impact(EffectSource source, Unit target)
    {
        LoseScreen.TextInfo info = castingAction?.killMethodInfo ?? source.action?.killMethodInfo ?? methodInfo;
        Vector3 velocity = PushDirection(source, target) * push.amount;
        if (target.Damage(damage, info, source.caster, source.parryable, velocity, visualType)
            && visualType != DamageVisualType.None && target.transformAnimations != null)
        {
            target.transformAnimations.Play(visualType);
        }
    }

    Vector3 PushDirection(EffectSource source, Unit target)
    {
        Vector3 direction = source.direction;
        Action action = castingAction ?? source.action;
        if (push.type == PushType.ActionFacing && action != null)
        {
            direction = action.caster.actionFacing;
        }
        else if (push.type == PushType.Radial)
        {
            direction = target.transform.position - source.location;
        }
        return new Vector3(direction.x, 0f, direction.z).normalized;
    }
}
