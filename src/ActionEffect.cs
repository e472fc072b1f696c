using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What an attack does to the units it hits. A search component or a missile component applies
/// it: Impact once per hit, Persist each frame after that while the hitting stage or flight goes
/// on, and Finish once when it ends, with every unit that was hit.
/// </summary>
public abstract class ActionEffect
{
    public virtual void Impact(EffectSource source, Unit target) { }

    public virtual void Persist(EffectSource source, Unit target) { }

    public virtual void Finish(EffectSource source, List<Unit> targets) { }

    public static implicit operator ActionEffect[](ActionEffect effect)
    {
        return new ActionEffect[] { effect };
    }
}

/// <summary>
/// Who applies an effect and from where.
/// </summary>
public class EffectSource
{
    /// <summary>
    /// The ActionComponent or MissileComponent that hit.
    /// </summary>
    public object component;
    public ActionUnit caster;
    /// <summary>
    /// The running action; null for a missile launched outside an action (a hit potato).
    /// </summary>
    public Action action;
    /// <summary>
    /// The Action or the Missile, handed to Unit.Damage.
    /// </summary>
    public IParryable parryable;
    /// <summary>
    /// Centre of the searched area, or the missile's position.
    /// </summary>
    public Vector3 location;
    /// <summary>
    /// Facing of the searched area, or the missile's flight direction.
    /// </summary>
    public Vector3 direction;
}
