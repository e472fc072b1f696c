/*
 * Buff whose reactions come from delegates instead of overrides. Each hook passes the current
 * stackCount to its delegate when one is set and otherwise does nothing. Damage with no delegate
 * is left unchanged and returns true. Equals compares only the five delegates, so two buffs built
 * from the same handlers compare equal whatever state they hold from Buff. GetHashCode adds the
 * hash of Buff to the hash of each delegate that is set.
 */
using UnityEngine;

/// <summary>
/// Buff that uses the action delegate system to stay versitile.
/// </summary>
public class DelegateBasedBuff : Buff
{
    /// <summary>
    /// Receives stackCount ahead of the usual OnDamage arguments. damage is passed by ref so the
    /// handler can change it, and its bool return becomes OnDamage's result.
    /// </summary>
    public delegate bool DamageDelegate(int stackCount, ref int damage, LoseScreen.TextInfo methodInfo, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType = DamageEffect.DamageVisualType.None);
    public delegate void StackDelegate(int stackCount);

    public DamageDelegate OnDamageDelegate;
    public StackDelegate OnStartDelegate;
    public StackDelegate OnFinishDelegate;
    public StackDelegate OnStackAddedDelegate;
    public StackDelegate OnStackRemovedDelegate;

    public override int GetHashCode()
    {
        // A null delegate adds 0, and the sum wraps on overflow in C#'s default unchecked context.
        return
            base.GetHashCode() + 
            (OnDamageDelegate == null ? 0 : OnDamageDelegate.GetHashCode()) + 
            (OnStartDelegate == null ? 0 : OnStartDelegate.GetHashCode()) + 
            (OnFinishDelegate == null ? 0 : OnFinishDelegate.GetHashCode()) +
            (OnStackAddedDelegate == null ? 0 : OnStackAddedDelegate.GetHashCode()) +
            (OnStackRemovedDelegate == null ? 0 : OnStackRemovedDelegate.GetHashCode());
    }

    public override bool Equals(object obj)
    {
        bool result = false;
        if (obj is DelegateBasedBuff)
        {
            // Each pair matches when both are null, or, when the other's delegate is set, when
            // Delegate.Equals holds, which compares target and method.
            if ((((DelegateBasedBuff)obj).OnDamageDelegate == null ? OnDamageDelegate == null : ((DelegateBasedBuff)obj).OnDamageDelegate.Equals(OnDamageDelegate)))
            {
                if ((((DelegateBasedBuff)obj).OnStartDelegate == null ? OnStartDelegate == null : ((DelegateBasedBuff)obj).OnStartDelegate.Equals(OnStartDelegate)))
                {
                    if ((((DelegateBasedBuff)obj).OnFinishDelegate == null ? OnFinishDelegate == null : ((DelegateBasedBuff)obj).OnFinishDelegate.Equals(OnFinishDelegate)))
                    {
                        if ((((DelegateBasedBuff)obj).OnStackAddedDelegate == null ? OnStackAddedDelegate == null : ((DelegateBasedBuff)obj).OnStackAddedDelegate.Equals(OnStackAddedDelegate)))
                        {
                            return (((DelegateBasedBuff)obj).OnStackRemovedDelegate == null ? OnStackRemovedDelegate == null : ((DelegateBasedBuff)obj).OnStackRemovedDelegate.Equals(OnStackRemovedDelegate));
                        }
                    }
                }
            }
        }
        // result is never set to true; this line is reached when obj is not a DelegateBasedBuff or
        // one of the first four delegates differs.
        return result;
    }

    /// <summary>
    /// All delegates start null, so every hook does nothing until the fields are assigned.
    /// </summary>
    public DelegateBasedBuff(int maxStackCount) : base(maxStackCount)
    {
    }

    public DelegateBasedBuff(int maxStackCount, DamageDelegate OnDamageDelegate, StackDelegate OnStartDelegate, StackDelegate OnFinishDelegate, StackDelegate OnStackAddedDelegate, StackDelegate OnStackRemovedDelegate) : base(maxStackCount)
    {
        this.OnDamageDelegate = OnDamageDelegate;
        this.OnStartDelegate = OnStartDelegate;
        this.OnFinishDelegate = OnFinishDelegate;
        this.OnStackAddedDelegate = OnStackAddedDelegate;
        this.OnStackRemovedDelegate = OnStackRemovedDelegate;
    }

    public override bool OnDamage(ref int damage, LoseScreen.TextInfo methodInfo, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType = DamageEffect.DamageVisualType.None)
    {
        if (OnDamageDelegate == null)
            return true;
        else
            return OnDamageDelegate(stackCount, ref damage, methodInfo, caster, parryable, velocity, damageType);
    }

    public override void OnStart()
    {
        if (OnStartDelegate != null)
            OnStartDelegate(stackCount);
    }

    public override void OnFinish()
    {
        if (OnFinishDelegate != null)
            OnFinishDelegate(stackCount);
    }

    public override void OnStackAdded()
    {
        if (OnStackAddedDelegate != null)
            OnStackAddedDelegate(stackCount);
    }

    public override void OnStackRemoved()
    {
        if (OnStackRemovedDelegate != null)
            OnStackRemovedDelegate(stackCount);
    }
}
