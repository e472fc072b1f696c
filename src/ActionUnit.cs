using UnityEngine;

/// <summary>
/// A fighter: each frame it reads its input, walks and faces the aim while no action runs, and
/// starts its actions on presses (rising edges of the held buttons).
/// </summary>
public abstract class ActionUnit : Unit
{
    public Action PrimaryAction, SecondaryAction, PrimaryCombo, SecondaryCombo, PrimaryChargedAction, SecondaryChargedCombo;
    protected bool usePrimaryCombo, useSecondaryCombo, useSecondaryChargedCombo;
    /// <summary>
    /// A combo pressed while the action before it still runs; it starts as soon as that action may
    /// be cut or ends.
    /// </summary>
    protected bool primaryCombo, secondaryCombo;
    public float parryDuration = 0.1f;
    public float CDR;
    public Vector3 actionFacing;
    public System.Type AINamesType;
    public int AIType;
    public int transferCharge;
    protected InputSource defaultInput;

    public float ActionHaste { get; private set; } = 1f;
    public Action CurrentAction { get; set; }

    /// <summary>
    /// Counts the hits that got through, so a move can stop when its caster is hit.
    /// </summary>
    public int damageCount;

    private Action queuedCombo;
    private bool primaryHeld, secondaryHeld;
    /// <summary>
    /// What the legs were last switched to by walking; null while an action has had them.
    /// </summary>
    private bool? walking;
    private Vector3 aim;
    private float stunEnd;

    protected abstract void CreateAI();

    protected abstract void SetAnimationTimes();

    public abstract float DangerRange();

    public InputSource GetAI()
    {
        return defaultInput;
    }

    public void SetActionHaste(float haste)
    {
        ActionHaste = haste;
        SetAnimationTimes();
    }

    public void AddPlayerTransferCharge(int amount, Sprite sprite)
    {
        transferCharge += amount;
    }

    public bool IsStunned()
    {
        return Time.time < stunEnd;
    }

    public void Stun(float seconds)
    {
        EndAction();
        stunEnd = Mathf.Max(stunEnd, Time.time + seconds);
        hpBar.ShowStun(seconds);
    }

    /// <summary>
    /// Runs after the fighter built its actions; buffs were removed at unload, so haste and CDR
    /// start from 1 and 0.
    /// </summary>
    protected override void OnLoadForPlay()
    {
        base.OnLoadForPlay();
        EndAction();
        primaryHeld = secondaryHeld = false;
        walking = null;
        stunEnd = 0f;
        CDR = 0f;
        foreach (Action a in new Action[] { PrimaryAction, SecondaryAction, PrimaryCombo, SecondaryCombo, PrimaryChargedAction, SecondaryChargedCombo })
        {
            a?.ResetCooldown();
        }
        SetActionHaste(1f);
        ActionText text = GetComponent<ActionText>();
        if (text != null)
        {
            text.LoadActionText(this);
        }
        CreateAI();
    }

    public override void OnRecycle()
    {
        base.OnRecycle();
        EndAction();
    }

    public override void Die()
    {
        EndAction();
        base.Die();
    }

    protected override bool OnDamage(int damage, LoseScreen.TextInfo castingMethodText, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType)
    {
        damageCount++;
        return base.OnDamage(damage, castingMethodText, caster, parryable, velocity, damageType);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        InputSource input = IsStunned() ? null : GetAI();
        Vector3 move = Vector3.zero;
        aim = Vector3.zero;
        bool primary = false, secondary = false;
        if (input != null)
        {
            input.UpdateInput();
            move = input.moveDirection;
            aim = input.aimDirection;
            primary = input.primary;
            secondary = input.secondary;
        }
        bool primaryPress = primary && !primaryHeld, secondaryPress = secondary && !secondaryHeld;
        primaryHeld = primary;
        secondaryHeld = secondary;

        if (CurrentAction == null)
        {
            bool walk = move.magnitude > 0;
            if (aim.magnitude > 0)
            {
                pivotManagerRotation = Quaternion.LookRotation(aim);
            }
            if (walk)
            {
                transform.position += move * speed * Time.deltaTime;
                pivotManager.SetLegTargetDirection(move);
            }
            if (walking != walk)
            {
                walking = walk;
                animations.SwitchTo(walk ? "Walk" : "Idle", false);
            }
        }

        if (primaryPress)
        {
            Press(PrimaryAction, usePrimaryCombo && Runs(SecondaryAction) ? PrimaryCombo : null);
        }
        if (secondaryPress)
        {
            Press(SecondaryAction, useSecondaryCombo && Runs(PrimaryAction) ? SecondaryCombo
                : useSecondaryChargedCombo && Runs(PrimaryChargedAction) ? SecondaryChargedCombo : null);
        }
        if (CurrentAction != null)
        {
            CurrentAction.Tick(primaryHeld);
        }
        if (CurrentAction == null || CurrentAction.Cuttable)
        {
            StartQueuedCombo();
        }
    }

    public bool StartQueuedCombo()
    {
        if (queuedCombo == null)
        {
            return false;
        }
        StartAction(queuedCombo);
        return true;
    }

    private bool Runs(Action action)
    {
        return action != null && CurrentAction == action;
    }

    /// <summary>
    /// A combo waits for the action before it; a plain press needs the action off cooldown and no
    /// running action that may not be cut.
    /// </summary>
    private void Press(Action action, Action combo)
    {
        if (combo != null)
        {
            Queue(combo);
        }
        else if (action != null && action.Ready && (CurrentAction == null || CurrentAction.Cuttable))
        {
            StartAction(action);
        }
    }

    private void Queue(Action combo)
    {
        queuedCombo = combo;
        primaryCombo = combo != null && combo == PrimaryCombo;
        secondaryCombo = combo != null && combo == SecondaryCombo;
    }

    /// <summary>
    /// Ends the running action and starts this one toward this frame's aim (or the current facing).
    /// </summary>
    public void StartAction(Action action)
    {
        EndAction(action);
        if (walking == true)
        {
            animations.SwitchTo("Idle", false);
        }
        walking = null;
        if (aim.magnitude > 0)
        {
            pivotManagerRotation = Quaternion.LookRotation(aim);
        }
        action.Begin(pivotManagerRotation * Vector3.forward);
    }

    private void EndAction(Action next = null)
    {
        Queue(null);
        if (CurrentAction != null)
        {
            CurrentAction.End(next);
        }
    }
}
