/*
 * Three-stack buff that adds cooldown reduction and action haste for each stack and absorbs all
 * incoming damage. A hit with positive damage removes the buff, and when the buff ends it recycles
 * the holder's potatoes.
 */
using UnityEngine;

public class PotatoBuff : Buff
{
    float CDR = 0.25f;
    float actionHaste = 0.2f;

    public PotatoBuff() : base(3) { }

    public override bool OnDamage(ref int damage, LoseScreen.TextInfo methodInfo, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType = DamageEffect.DamageVisualType.None)
    {
        if (damage > 0)
        {
            // The hit that removes the buff is also zeroed below.
            holder.RemoveBuff(this, true);
        }
        damage = 0;
        return true;
    }

    public override void OnStackAdded()
    {
        // Each stack adds to the holder's stats and OnStackRemoved subtracts the same amounts, so
        // they must be called in pairs.
        holder.CDR += CDR;
        holder.SetActionHaste(holder.ActionHaste + actionHaste);
    }

    public override void OnStackRemoved()
    {
        holder.CDR -= CDR;
        holder.SetActionHaste(holder.ActionHaste - actionHaste);
    }

    public override void OnFinish()
    {
        // The holder must be a Blueberry, or the cast throws.
        Blueberry b = (Blueberry)holder;
        foreach (BuffPotato p in b.potatoes)
        {
            p.Recycle();
        }
        b.potatoes.Clear();
    }
}
