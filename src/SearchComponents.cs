using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the search components: an area, its placement and the splat that shows it. A chained
/// component works on its source's area and placement and shares the splat of the chain's root.
/// </summary>
public abstract class AttackComponent : ActionComponent
{
    protected ActionUnit caster;
    protected ISearchArea area;
    protected ActionPlacement placement;
    ObjectPool<Splat> pool;
    AttackComponent root;
    Splat splat;

    protected AttackComponent(ActionUnit caster, ObjectPool<Splat> pool, ISearchArea area, ActionPlacement placement)
    {
        this.caster = caster;
        this.pool = pool;
        this.area = area;
        this.placement = placement;
        placement.caster = caster;
        root = this;
    }

    protected AttackComponent(AttackComponent source)
    {
        caster = source.caster;
        pool = source.pool;
        area = source.area;
        placement = source.placement;
        root = source.root;
    }

    /// <summary>
    /// The chain's splat while it is shown, else null.
    /// </summary>
    protected Splat Splat
    {
        get { return root.splat; }
    }

    /// <summary>
    /// Shows a fresh splat from the pool as the chain's, at the placement, on the ground, sized to
    /// the area.
    /// </summary>
    protected void ShowSplat()
    {
        EndSplat();
        root.splat = pool.Give();
        root.splat.Place(placement, p => new Vector3(p.x, 0f, p.z), 1f);
        Vector2 size = area.GetSplatSize();
        root.splat.SetSize(size.x, size.y);
    }

    /// <summary>
    /// Fades the chain's splat; it recycles itself once faded.
    /// </summary>
    protected void EndSplat()
    {
        if (root.splat != null)
        {
            root.splat.StartFade();
            root.splat = null;
        }
    }

    protected void FillSplat(float time, float duration)
    {
        if (Splat != null && duration > 0f)
        {
            Splat.PhaseUpdate(time, duration);
        }
    }

    /// <summary>
    /// A chain that the action taking over goes on with, as a held attack turning into the charged
    /// one, keeps its splat.
    /// </summary>
    public override void OnActionEnd(Action action)
    {
        if (action.next == null || !action.next.HasComponent(c => c is AttackComponent a && a.root == root))
        {
            EndSplat();
        }
    }
}

/// <summary>
/// Shows the splat (unless the indicator is hidden until the chain executes) and fills it as its
/// stage runs.
/// </summary>
public class SearchChannelComponent : AttackComponent
{
    bool showAttackIndicator;

    public SearchChannelComponent(ActionUnit caster, ObjectPool<Splat> pool, ISearchArea area, ActionPlacement placement, bool showAttackIndicator = true) : base(caster, pool, area, placement)
    {
        this.showAttackIndicator = showAttackIndicator;
    }

    public override void OnStageStart(Action action)
    {
        if (showAttackIndicator)
        {
            ShowSplat();
        }
    }

    public override void OnStageUpdate(Action action, float time, float duration)
    {
        FillSplat(time, duration);
    }

    public override void OnStageFinish(Action action)
    {
        FillSplat(1f, 1f);
    }
}

/// <summary>
/// Keeps the splat while held, advancing its base phase; with flash, it pulses from white toward
/// red as the hold runs.
/// </summary>
public class SearchHoldComponent : AttackComponent
{
    bool flash;

    public SearchHoldComponent(AttackComponent source, bool flash = false) : base(source)
    {
        this.flash = flash;
    }

    public override void OnStageStart(Action action)
    {
        if (Splat == null)
        {
            return;
        }
        Splat.AdvanceBasePhase();
        if (flash)
        {
            Splat.StartFlashing(4f, new Color(1f, 1f, 1f, 1f));
        }
    }

    public override void OnStageUpdate(Action action, float time, float duration)
    {
        if (flash && Splat != null && duration > 0f)
        {
            float charge = Mathf.Min(time / duration, 1f);
            Splat.ChangeFlashColor(new Color(1f, 1f - charge, 1f - charge, 1f));
        }
    }

    public override void OnStageFinish(Action action)
    {
        if (flash && Splat != null)
        {
            Splat.StopFlashing();
        }
    }
}

/// <summary>
/// Applies its effects to the caster's enemies in the area and to the targets added to its
/// tracker: Impact on each new hit, Persist each frame for those hit in the stage, Finish with
/// them when the stage ends.
/// </summary>
public class SearchExecuteComponent : AttackComponent
{
    /// <summary>
    /// Regular follows the placement; Fixed keeps the area where the stage started; Reverse follows
    /// and runs the splat's fill backwards.
    /// </summary>
    public enum Type
    {
        Regular,
        Fixed,
        Reverse
    }

    ActionEffect[] effects;
    TargetTracker tracker;
    int phaseAdvance;
    bool endsChain;
    Type searchType;
    bool standalone;
    bool hit;
    bool running;
    bool searched;
    Vector3 fixedPosition;
    Vector3 fixedDirection;
    EffectSource effectSource = new EffectSource();
    List<Unit> stageHits = new List<Unit>();

    /// <summary>
    /// phaseAdvance: splat phases advanced when the stage starts; endsChain: the splat fades when
    /// the stage finishes.
    /// </summary>
    public SearchExecuteComponent(AttackComponent source, ActionEffect[] effects = null, TargetTracker tracker = null, int phaseAdvance = 1, bool endsChain = true, Type searchType = Type.Regular) : base(source)
    {
        Setup(effects, tracker, phaseAdvance, endsChain, searchType);
    }

    public SearchExecuteComponent(AttackComponent source, params ActionEffect[] effects) : this(source, effects, null, 1)
    {
    }

    /// <summary>
    /// Standalone: shows its own splat from the pool during its stage.
    /// </summary>
    public SearchExecuteComponent(ActionUnit caster, ObjectPool<Splat> pool, ISearchArea area, ActionPlacement placement, ActionEffect[] effects = null, TargetTracker tracker = null, int phaseAdvance = 1, bool endsChain = true, Type searchType = Type.Regular) : base(caster, pool, area, placement)
    {
        standalone = true;
        Setup(effects, tracker, phaseAdvance, endsChain, searchType);
    }

    void Setup(ActionEffect[] effects, TargetTracker tracker, int phaseAdvance, bool endsChain, Type searchType)
    {
        this.effects = effects ?? new ActionEffect[0];
        this.tracker = tracker ?? new TargetTracker();
        this.phaseAdvance = phaseAdvance;
        this.endsChain = endsChain;
        this.searchType = searchType;
        effectSource.component = this;
        effectSource.caster = caster;
    }

    /// <summary>
    /// Whether this component hit anything since its action started.
    /// </summary>
    public bool HitTargets()
    {
        return hit;
    }

    public override void OnActionStart(Action action)
    {
        hit = false;
        tracker.Reset();
    }

    public override void OnStageStart(Action action)
    {
        // A chain with its indicator hidden shows its splat once its execute stage starts.
        if (standalone || Splat == null)
        {
            ShowSplat();
        }
        for (int i = 0; i < phaseAdvance && Splat != null; i++)
        {
            Splat.AdvancePhase();
        }
        fixedPosition = placement.GetPosition();
        fixedDirection = placement.Direction;
        effectSource.action = action;
        effectSource.parryable = action;
        tracker.OnStageStart(this);
        stageHits.Clear();
        running = true;
        searched = false;
    }

    public override void OnStageUpdate(Action action, float time, float duration)
    {
        if (!running)
        {
            return;
        }
        FillSplat(searchType == Type.Reverse ? duration - time : time, duration);
        Search();
    }

    public override void OnStageFinish(Action action)
    {
        if (running && !searched)
        {
            Search();
        }
        // Not started, or a hit already ended the stage from inside Search.
        if (!running)
        {
            return;
        }
        running = false;
        foreach (ActionEffect effect in effects)
        {
            effect.Finish(effectSource, new List<Unit>(stageHits));
        }
        if (endsChain)
        {
            EndSplat();
        }
    }

    void Search()
    {
        searched = true;
        bool follow = searchType != Type.Fixed;
        effectSource.location = follow ? placement.GetPosition() : fixedPosition;
        effectSource.direction = follow ? placement.Direction : fixedDirection;
        for (int i = 0; i < stageHits.Count; i++)
        {
            foreach (ActionEffect effect in effects)
            {
                effect.Persist(effectSource, stageHits[i]);
            }
        }

        List<Unit> candidates = area.FindUnits(effectSource.location, effectSource.direction);
        candidates.RemoveAll(unit => !caster.IsAgainst(unit));
        candidates.AddRange(tracker.addedTargets);
        foreach (Unit unit in candidates)
        {
            // An Impact may end the stage (an advance trigger); then nothing more is hit.
            if (!running)
            {
                break;
            }
            if (!tracker.TryHit(this, unit))
            {
                continue;
            }
            stageHits.Add(unit);
            hit = true;
            foreach (ActionEffect effect in effects)
            {
                effect.Impact(effectSource, unit);
            }
        }
    }
}

/// <summary>
/// Records which component hit which unit. Each component hits a unit at most once per action
/// (once per stage of its own with reHit); without multipleHit the first component to hit a unit
/// in a stage takes it from the others sharing the tracker.
/// </summary>
public class TargetTracker
{
    bool multipleHit;
    bool reHit;
    HashSet<(object, Unit)> hits = new HashSet<(object, Unit)>();
    Dictionary<Unit, object> stageHitters = new Dictionary<Unit, object>();
    public List<Unit> addedTargets = new List<Unit>();

    public TargetTracker(bool multipleHit = false, bool reHit = false)
    {
        this.multipleHit = multipleHit;
        this.reHit = reHit;
    }

    /// <summary>
    /// The components using this tracker hit the target wherever it is, until an action using
    /// it starts again.
    /// </summary>
    public void AddTarget(Unit target)
    {
        if (!addedTargets.Contains(target))
        {
            addedTargets.Add(target);
        }
    }

    public bool HasTarget(object component, Unit target)
    {
        return hits.Contains((component, target));
    }

    public void Reset()
    {
        hits.Clear();
        stageHitters.Clear();
        addedTargets.Clear();
    }

    public void OnStageStart(object component)
    {
        stageHitters.Clear();
        if (reHit)
        {
            hits.RemoveWhere(h => h.Item1 == component);
        }
    }

    public bool TryHit(object component, Unit target)
    {
        if (HasTarget(component, target))
        {
            return false;
        }
        if (!multipleHit && stageHitters.TryGetValue(target, out object other) && other != component)
        {
            return false;
        }
        hits.Add((component, target));
        stageHitters[target] = component;
        return true;
    }
}
