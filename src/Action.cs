using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A move of a fighter: its stages run in order, a node whose condition fails at the moment it is
/// reached is skipped with everything added to it, and a Cooldown stage is not played but gives the
/// cooldown, duration x (1 - CDR) counted from the start. Stage times are divided by ActionHaste.
/// </summary>
public class Action : IParryable
{
    public ActionUnit caster;
    public LoseScreen.TextInfo killMethodInfo;
    /// <summary>
    /// The action that took over when this one last ended, or null.
    /// </summary>
    public Action next;

    private float angle;
    private float cooldown;
    private float readyTime;
    private List<ActionStageNode> nodes = new List<ActionStageNode>();
    /// <summary>
    /// For each node (in running order), the index just past the nodes added to it.
    /// </summary>
    private List<int> ends = new List<int>();
    private List<ActionComponent> components = new List<ActionComponent>();

    private int index;
    private float time;
    private bool inStage;
    /// <summary>
    /// Grows whenever a stage starts or the action ends, so a hook loop sees that a hook moved the
    /// action on.
    /// </summary>
    private int serial;

    public Action(ActionUnit caster, float angle, params ActionStage[] stages)
    {
        this.caster = caster;
        this.angle = angle;
        foreach (ActionStage stage in stages)
        {
            Add(stage);
        }
    }

    public Action(ActionUnit caster, float angle, ActionStageNode root) : this(caster, angle)
    {
        Add(root);
    }

    public bool Ready
    {
        get { return Time.time >= readyTime; }
    }

    /// <summary>
    /// True once a stage made with finishOnExecuteComplete has run: a combo or a new press may cut
    /// the rest.
    /// </summary>
    public bool Cuttable { get; private set; }

    private ActionStage Stage
    {
        get { return nodes[index].stage; }
    }

    private void Add(ActionStageNode node)
    {
        int i = nodes.Count;
        nodes.Add(node);
        ends.Add(0);
        if (node.stage.type == ActionStage.Type.Cooldown)
        {
            cooldown = node.stage.duration;
        }
        foreach (ActionComponent c in node.stage.components)
        {
            if (!components.Contains(c))
            {
                components.Add(c);
            }
        }
        foreach (ActionStageNode child in node.children)
        {
            Add(child);
        }
        ends[i] = nodes.Count;
    }

    public void ResetCooldown()
    {
        readyTime = 0f;
    }

    public void Begin(Vector3 facing)
    {
        caster.CurrentAction = this;
        facing = Quaternion.Euler(0, angle, 0) * facing;
        facing.y = 0;
        caster.actionFacing = facing.normalized;
        readyTime = Time.time + cooldown * (1 - caster.CDR);
        Cuttable = false;
        if (Each(components, c => c.OnActionStart(this)))
        {
            Reach(0);
        }
    }

    /// <summary>
    /// Runs the hook on each component in turn; false when a hook moved the action on.
    /// </summary>
    private bool Each(IList<ActionComponent> list, System.Action<ActionComponent> hook)
    {
        int s = serial;
        foreach (ActionComponent c in list)
        {
            hook(c);
            if (serial != s)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Starts the first stage to play from node i on, or ends the action when none is left.
    /// </summary>
    private void Reach(int i)
    {
        for (; i < nodes.Count; i++)
        {
            if (nodes[i].condition != null && !nodes[i].condition())
            {
                i = ends[i] - 1;
            }
            else if (nodes[i].stage.type != ActionStage.Type.Cooldown)
            {
                break;
            }
        }
        if (i >= nodes.Count)
        {
            End();
            return;
        }
        index = i;
        time = 0f;
        inStage = true;
        serial++;
        Each(Stage.components, c => c.OnStageStart(this));
    }

    /// <summary>
    /// One frame of the running stage. A Hold stage ends on release; held through its whole length
    /// in PrimaryAction it turns the action into PrimaryChargedAction.
    /// </summary>
    public void Tick(bool held)
    {
        ActionStage stage = Stage;
        float duration = stage.duration / caster.ActionHaste;
        time += Time.deltaTime;
        if (stage.type == ActionStage.Type.Hold && !held)
        {
            AdvanceStage(1);
            return;
        }
        float t = Mathf.Min(time, duration);
        if (!Each(stage.components, c => c.OnStageUpdate(this, t, duration)) || time < duration)
        {
            return;
        }
        if (stage.type == ActionStage.Type.Hold && this == caster.PrimaryAction && caster.PrimaryChargedAction != null)
        {
            caster.StartAction(caster.PrimaryChargedAction);
            return;
        }
        AdvanceStage(1);
    }

    /// <summary>
    /// The running stage finishes now and the action goes count stages on (1 = the next one),
    /// unless a queued combo cuts it there.
    /// </summary>
    public void AdvanceStage(int count)
    {
        if (caster.CurrentAction != this || !inStage)
        {
            return;
        }
        inStage = false;
        int next = index + count;
        if (Stage.finishOnExecuteComplete)
        {
            Cuttable = true;
        }
        if (Each(Stage.components, c => c.OnStageFinish(this)) && !(Cuttable && caster.StartQueuedCombo()))
        {
            Reach(next);
        }
    }

    public bool HasComponent(System.Predicate<ActionComponent> match)
    {
        return components.Exists(match);
    }

    public void End(Action next = null)
    {
        if (caster.CurrentAction != this)
        {
            return;
        }
        this.next = next;
        caster.CurrentAction = null;
        inStage = false;
        serial++;
        foreach (ActionComponent c in components)
        {
            c.OnActionEnd(this);
        }
    }
}

public class ActionStage
{
    public enum Type
    {
        Cooldown,
        Channel,
        Hold,
        Execute
    }

    public Type type;
    public float duration;
    public bool finishOnExecuteComplete;
    public ActionComponent[] components;

    public ActionStage(Type type, float duration, params ActionComponent[] components) : this(type, duration, false, components) { }

    public ActionStage(Type type, float duration, bool finishOnExecuteComplete, params ActionComponent[] components)
    {
        this.type = type;
        this.duration = duration;
        this.finishOnExecuteComplete = finishOnExecuteComplete;
        this.components = components;
    }

    public ActionStage(Type type, float duration, ActionComponent a, bool finishOnExecuteComplete) : this(type, duration, finishOnExecuteComplete, a) { }

    public ActionStage(Type type, float duration, ActionComponent a, ActionComponent b, bool finishOnExecuteComplete) : this(type, duration, finishOnExecuteComplete, a, b) { }

    public ActionStage(Type type, float duration, ActionComponent a, ActionComponent b, ActionComponent c, bool finishOnExecuteComplete) : this(type, duration, finishOnExecuteComplete, a, b, c) { }

    public ActionStage(Type type, float duration, ActionComponent a, ActionComponent b, ActionComponent c, ActionComponent d, bool finishOnExecuteComplete) : this(type, duration, finishOnExecuteComplete, a, b, c, d) { }

    public ActionStage(Type type, float duration, ActionComponent a, ActionComponent b, ActionComponent c, ActionComponent d, ActionComponent e, bool finishOnExecuteComplete) : this(type, duration, finishOnExecuteComplete, a, b, c, d, e) { }
}

/// <summary>
/// A stage with the condition checked when it is reached and the nodes added to it, which run after
/// it and only when it ran.
/// </summary>
public class ActionStageNode
{
    public System.Func<bool> condition;
    public ActionStage stage;
    public List<ActionStageNode> children = new List<ActionStageNode>();

    public ActionStageNode(System.Func<bool> condition, ActionStage stage)
    {
        this.condition = condition;
        this.stage = stage;
    }

    public static implicit operator ActionStageNode(ActionStage stage)
    {
        return new ActionStageNode(null, stage);
    }

    /// <summary>
    /// Adds b to a, after what a already holds, and returns a.
    /// </summary>
    public static ActionStageNode operator +(ActionStageNode a, ActionStageNode b)
    {
        a.children.Add(b);
        return a;
    }
}
