using UnityEngine;

/// <summary>
/// A stackable effect on a unit. Buffs are equal by type, so a new buff of a stored type stacks
/// on the stored instance.
/// </summary>
public class Buff
{
    public int stackCount;
    public int maxStackCount;
    public ActionUnit holder;

    public Buff(int maxStackCount)
    {
        this.maxStackCount = maxStackCount;
    }

    public virtual void OnStart() { }

    public virtual void OnFinish() { }

    public virtual void OnStackAdded() { }

    public virtual void OnStackRemoved() { }

    /// <summary>
    /// May lower damage; false cancels the hit.
    /// </summary>
    public virtual bool OnDamage(ref int damage, LoseScreen.TextInfo methodInfo, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType = DamageEffect.DamageVisualType.None)
    {
        return true;
    }

    public override bool Equals(object obj)
    {
        return obj != null && obj.GetType() == GetType();
    }

    public override int GetHashCode()
    {
        return GetType().GetHashCode();
    }
}
