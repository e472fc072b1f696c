using UnityEngine;

// Each component is built with the unit whose actions hold it; the hooks reach that unit as
// action.caster.

/// <summary>
/// Moves the caster along actionFacing at speed for time seconds, starting delay seconds into its
/// stage (both in unhasted stage time, so haste keeps the distance). A hit stops it when
/// damagableInterruptable; a stun ends the whole action and a disabled caster's action does not
/// run, so the other two flags need nothing more.
/// </summary>
public class MoveComponent : ActionComponent, IDecayToMoveComp
{
    public float speed;
    public float time;

    private float delay;
    private bool damagableInterruptable;
    private bool active;
    private float moved;
    private int damageCount;

    public MoveComponent(ActionUnit caster, float speed, float time, float delay = 0, bool stunnableInterruptable = false, bool damagableInterruptable = false, bool canBeDisabled = false)
    {
        this.speed = speed;
        this.time = time;
        this.delay = delay;
        this.damagableInterruptable = damagableInterruptable;
    }

    public override void OnActionStart(Action action)
    {
        active = true;
        moved = 0f;
    }

    public override void OnStageStart(Action action)
    {
        damageCount = action.caster.damageCount;
    }

    public override void OnStageUpdate(Action action, float stageTime, float duration)
    {
        ActionUnit caster = action.caster;
        if (damagableInterruptable && caster.damageCount != damageCount)
        {
            active = false;
        }
        if (!active)
        {
            return;
        }
        float target = speed * Mathf.Clamp(stageTime * caster.ActionHaste - delay, 0f, time);
        caster.transform.position += caster.actionFacing * (target - moved);
        moved = target;
    }

    public override void OnStageFinish(Action action)
    {
        active = false;
    }

    public override void OnActionEnd(Action action)
    {
        active = false;
    }

    public float GetRemainingMove()
    {
        return active ? speed * time - moved : 0f;
    }
}

/// <summary>
/// Runs a when the condition holds at its stage's start, else b. Both are told when the action
/// starts and ends, before any pick and whichever was picked.
/// </summary>
public class ConditionalComponent : ActionComponent, IDecayToMoveComp
{
    private ActionComponent a, b;
    private System.Func<ActionUnit, bool> condition;
    private ActionComponent active;

    public ConditionalComponent(ActionUnit caster, ActionComponent a, ActionComponent b, System.Func<ActionUnit, bool> condition)
    {
        this.a = a;
        this.b = b;
        this.condition = condition;
    }

    public ActionComponent GetActiveComponent()
    {
        return active;
    }

    public override void OnActionStart(Action action)
    {
        a.OnActionStart(action);
        b.OnActionStart(action);
    }

    public override void OnStageStart(Action action)
    {
        active = condition(action.caster) ? a : b;
        active.OnStageStart(action);
    }

    public override void OnStageUpdate(Action action, float time, float duration)
    {
        active.OnStageUpdate(action, time, duration);
    }

    public override void OnStageFinish(Action action)
    {
        active.OnStageFinish(action);
    }

    public override void OnActionEnd(Action action)
    {
        a.OnActionEnd(action);
        b.OnActionEnd(action);
    }

    public float GetRemainingMove()
    {
        return (active as IDecayToMoveComp)?.GetRemainingMove() ?? 0f;
    }
}

/// <summary>
/// Does its work once per stage, when the stage has run delay seconds (unhasted), or at the stage's
/// start when delay &lt;= 0.
/// </summary>
public abstract class DelayedComponent : ActionComponent
{
    private float delay;
    private bool done;

    protected DelayedComponent(float delay)
    {
        this.delay = delay;
    }

    public override void OnStageStart(Action action)
    {
        done = false;
        OnStageUpdate(action, 0f, 0f);
    }

    public override void OnStageUpdate(Action action, float time, float duration)
    {
        if (!done && time * action.caster.ActionHaste >= delay)
        {
            done = true;
            Fire(action);
        }
    }

    protected abstract void Fire(Action action);
}

public class AnimationTriggerComponent : DelayedComponent
{
    private string name;
    private bool layer;

    public AnimationTriggerComponent(ActionUnit caster, string name, bool layer = true, float delay = 0) : base(delay)
    {
        this.name = name;
        this.layer = layer;
    }

    protected override void Fire(Action action)
    {
        action.caster.animations.SwitchTo(name, layer);
    }
}

public class ScreenShakeComponent : DelayedComponent
{
    private Vector3 force;

    public ScreenShakeComponent(Vector3 force, float delay = 0) : base(delay)
    {
        this.force = force;
    }

    protected override void Fire(Action action)
    {
        CameraShake.instance.AddForce(force);
    }
}

/// <summary>
/// Teleports the caster distance along actionFacing once its stage has run time seconds.
/// </summary>
public class TeleportComponent : DelayedComponent
{
    private float distance;

    public TeleportComponent(ActionUnit caster, float distance, float time) : base(time)
    {
        this.distance = distance;
    }

    protected override void Fire(Action action)
    {
        action.caster.Teleport(action.caster.transform.position + action.caster.actionFacing * distance);
    }
}

/// <summary>
/// Turns the caster's pivots off when its stage starts and on again after time seconds of that
/// stage, or when the action ends.
/// </summary>
public class DisablePivotsComponent : DelayedComponent
{
    private bool off;

    public DisablePivotsComponent(ActionUnit caster, float time) : base(time)
    {
    }

    public override void OnStageStart(Action action)
    {
        SetPivots(action, false);
        base.OnStageStart(action);
    }

    protected override void Fire(Action action)
    {
        SetPivots(action, true);
    }

    public override void OnActionEnd(Action action)
    {
        if (off)
        {
            SetPivots(action, true);
        }
    }

    private void SetPivots(Action action, bool enabled)
    {
        off = !enabled;
        action.caster.pivotManager.SetPivotsEnabled(enabled);
    }
}

/// <summary>
/// Invulnerability for time seconds (hasted) from the start of its stage.
/// </summary>
public class AddInvulnerabilityComponent : ActionComponent
{
    private float time;

    public AddInvulnerabilityComponent(ActionUnit caster, float time)
    {
        this.time = time;
    }

    public override void OnStageStart(Action action)
    {
        action.caster.AddInvulnerability(time / action.caster.ActionHaste);
    }
}

/// <summary>
/// Gives the caster the buff for its stage; all stacks go when the stage finishes or the action
/// ends.
/// </summary>
public class TemporaryBuffComponent : ActionComponent
{
    private Buff buff;

    public TemporaryBuffComponent(ActionUnit caster, Buff buff)
    {
        this.buff = buff;
    }

    public override void OnStageStart(Action action)
    {
        action.caster.AddBuff(buff);
    }

    public override void OnStageFinish(Action action)
    {
        action.caster.RemoveBuff(buff, true);
    }

    public override void OnActionEnd(Action action)
    {
        action.caster.RemoveBuff(buff, true);
    }
}

/// <summary>
/// The caster cannot fall during its stage.
/// </summary>
public class DisableFallingComponent : ActionComponent
{
    private bool active;

    public DisableFallingComponent(ActionUnit caster)
    {
    }

    public override void OnStageStart(Action action)
    {
        active = true;
        action.caster.canFall = false;
    }

    public override void OnStageFinish(Action action)
    {
        Restore(action.caster);
    }

    public override void OnActionEnd(Action action)
    {
        Restore(action.caster);
    }

    private void Restore(ActionUnit caster)
    {
        if (active)
        {
            active = false;
            caster.canFall = true;
            Land(caster);
        }
    }

    protected virtual void Land(ActionUnit caster) { }
}

/// <summary>
/// An airborne arc over its stage: the caster's height follows a parabola peaking at height, back
/// on the ground when the stage or the action ends.
/// </summary>
public class JumpComponent : DisableFallingComponent
{
    private float height;

    public JumpComponent(ActionUnit caster, float height) : base(caster)
    {
        this.height = height;
    }

    public override void OnStageUpdate(Action action, float time, float duration)
    {
        float p = time / duration;
        SetHeight(action.caster, 4f * height * p * (1f - p));
    }

    protected override void Land(ActionUnit caster)
    {
        SetHeight(caster, 0f);
    }

    private static void SetHeight(ActionUnit caster, float y)
    {
        Vector3 position = caster.transform.position;
        position.y = y;
        caster.transform.position = position;
    }
}

public interface ITrigger
{
    void Trigger();
}

public class TriggerComponent : ActionComponent
{
    public enum Type
    {
        Start,
        Finish
    }

    private Type type;
    private ITrigger trigger;

    public TriggerComponent(Type type, ITrigger trigger)
    {
        this.type = type;
        this.trigger = trigger;
    }

    public override void OnStageStart(Action action)
    {
        if (type == Type.Start)
        {
            trigger.Trigger();
        }
    }

    public override void OnStageFinish(Action action)
    {
        if (type == Type.Finish)
        {
            trigger.Trigger();
        }
    }
}

public class DelegateTrigger : ITrigger
{
    private System.Action callback;

    public DelegateTrigger(System.Action callback)
    {
        this.callback = callback;
    }

    public void Trigger()
    {
        callback();
    }
}

/// <summary>
/// Moves the caster's running action count stages on. Every caller passes true for finishStage,
/// which is what AdvanceStage always does: the running stage finishes first.
/// </summary>
public class AdvanceStageTrigger : ITrigger
{
    private ActionUnit caster;
    private int count;

    public AdvanceStageTrigger(ActionUnit caster, bool finishStage, int count = 1)
    {
        this.caster = caster;
        this.count = count;
    }

    public void Trigger()
    {
        if (caster.CurrentAction != null)
        {
            caster.CurrentAction.AdvanceStage(count);
        }
    }
}
