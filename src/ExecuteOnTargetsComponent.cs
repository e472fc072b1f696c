using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies its effects, in its stage, to the targets added during the action: Impact at the stage
/// start, Persist each frame, Finish at the stage end.
/// </summary>
public class ExecuteOnTargetsComponent : ActionComponent
{
    ActionEffect[] effects;
    List<Unit> targets = new List<Unit>();
    EffectSource source = new EffectSource();

    public ExecuteOnTargetsComponent(ActionUnit caster, params ActionEffect[] effects)
    {
        this.effects = effects;
        source.component = this;
        source.caster = caster;
    }

    public void AddTarget(Unit target)
    {
        if (!targets.Contains(target))
        {
            targets.Add(target);
        }
    }

    /// <summary>
    /// Whether a target was added since the action started.
    /// </summary>
    public bool HasTarget()
    {
        return targets.Count > 0;
    }

    public override void OnActionStart(Action action)
    {
        targets.Clear();
    }

    public override void OnStageStart(Action action)
    {
        source.action = action;
        source.parryable = action;
        Apply((effect, target) => effect.Impact(source, target));
    }

    public override void OnStageUpdate(Action action, float time, float duration)
    {
        Apply((effect, target) => effect.Persist(source, target));
    }

    public override void OnStageFinish(Action action)
    {
        Locate();
        foreach (ActionEffect effect in effects)
        {
            effect.Finish(source, new List<Unit>(targets));
        }
    }

    void Apply(System.Action<ActionEffect, Unit> hook)
    {
        Locate();
        for (int i = 0; i < targets.Count; i++)
        {
            foreach (ActionEffect effect in effects)
            {
                hook(effect, targets[i]);
            }
        }
    }

    void Locate()
    {
        source.location = source.caster.transform.position;
        source.direction = source.caster.actionFacing;
    }
}
