using UnityEngine;

/// <summary>
/// One way to fight: Score says how well it fits this frame (0 to 1); Act sets the behavior's input
/// in the frames it is the best.
/// </summary>
public abstract class Strategy
{
    public string name;
    /// <summary>
    /// While this strategy drives, the behavior targets a potato rather than an enemy fighter.
    /// </summary>
    public bool wantsPotato;

    protected Strategy(string name)
    {
        this.name = name;
    }

    public abstract float Score(Behavior behavior);

    public abstract void Act(Behavior behavior);
}

/// <summary>
/// Backs away, turning aside, while the enemy's action can reach the unit; circles the enemy
/// instead when cornered.
/// </summary>
public class Evade : Strategy
{
    public Evade() : base("Evade")
    {
    }

    public override float Score(Behavior behavior)
    {
        // Danger fades with distance, as an unknown DangerRange (10000) counts everywhere.
        return behavior.Danger(0f) ? 0.6f * Mathf.Min(1f, 4f / behavior.distance) : 0f;
    }

    public override void Act(Behavior behavior)
    {
        Vector3 toEnemy = behavior.Toward(behavior.enemy.Get2DPosition());
        behavior.Walk(behavior.cornered ? Behavior.Turn(toEnemy, 1.2f) : Behavior.Turn(-toEnemy, 0.5f));
        behavior.aimDirection = toEnemy;
    }
}

/// <summary>
/// Walks into the [min, max] distance band of the target, then presses the buttons of one of the
/// unit's moves and follows its CurrentAction until the move's last action has started. The score
/// rises with the time since that last happened, so every move gets its turn.
/// </summary>
public class ActionStrategy : Strategy
{
    /// <summary>
    /// Tap: primary, released after `hold`. Charge: primary held into PrimaryChargedAction.
    /// Secondary: secondary. PrimaryCombo: secondary, then primary during SecondaryAction.
    /// SecondaryCombo: a tap, then secondary during PrimaryAction. ChargedCombo: a charge, then
    /// secondary during PrimaryChargedAction.
    /// </summary>
    public enum Move { Tap, Charge, Secondary, PrimaryCombo, SecondaryCombo, ChargedCombo }

    /// <summary>
    /// Time scale (seconds) of how an unused move's score rises; see Score.
    /// </summary>
    private const float period = 8f;

    public float min;
    public float max;
    /// <summary>
    /// Seconds the primary stays held once PrimaryAction has started (Tap and SecondaryCombo).
    /// </summary>
    public float hold;
    /// <summary>
    /// How far the move carries the unit along the aim (negative: backwards); it starts only when
    /// that path, and 40% more, has ground under it.
    /// </summary>
    public float travel;
    /// <summary>
    /// The travel starts at the target, where the move first takes the unit.
    /// </summary>
    public bool past;
    /// <summary>
    /// Seconds ahead of the enemy's motion to aim.
    /// </summary>
    public System.Func<Behavior, float> lead;
    /// <summary>
    /// Where this is false, the score is a third.
    /// </summary>
    public System.Func<Behavior, bool> when;
    /// <summary>
    /// Aims away from the target for the second press, for combos built facing backwards.
    /// </summary>
    public bool reverse;
    /// <summary>
    /// Faces away from the target for the whole move, for moves that strike behind.
    /// </summary>
    public bool away;

    private Move move;
    private int step;
    private float stepStart;
    private float lastUsed = -5f;
    private float waited;

    public ActionStrategy(string name, Move move, float min, float max) : base(name)
    {
        this.move = move;
        this.min = min;
        this.max = max;
    }

    public override float Score(Behavior behavior)
    {
        if (step > 0)
        {
            return 1f;
        }
        float d = Vector3.Distance(behavior.unit.Get2DPosition(), behavior.Pick(wantsPotato).Get2DPosition());
        float fit = 1f / (1f + Mathf.Max(0f, Mathf.Max(min - d, d - max)) / 3f);
        if (when != null && !when(behavior))
        {
            fit /= 3f;
        }
        // Unused for over a period, the move minds its fit less and less, so it gets its turn.
        float unused = (behavior.clock - lastUsed) / period;
        fit += (1f - fit) * Mathf.Clamp01(unused - 1f);
        return 0.9f * fit * Mathf.Min(1f, 0.2f + unused) * (Opener(behavior.unit).Ready ? 1f : 0.2f);
    }

    public override void Act(Behavior behavior)
    {
        ActionUnit unit = behavior.unit;
        Action current = unit.CurrentAction;
        bool secondaryFirst = move == Move.Secondary || move == Move.PrimaryCombo;
        bool charged = move == Move.Charge || move == Move.ChargedCombo;
        Action opener = Opener(unit);
        Vector3 aim = behavior.Toward(behavior.Predict(lead == null ? 0f : lead(behavior)));
        Vector3 facing = away ? -aim : aim;
        behavior.aimDirection = facing;

        if (step == 0)
        {
            Vector3 from = past ? behavior.target.Get2DPosition() : unit.Get2DPosition();
            bool clear = Pathing.DirectPathHasNoHoles(from, from + facing * travel * 1.4f, unit.GetCollisionAgent().GetColliderRadius());
            if (behavior.distance > max)
            {
                behavior.Walk(aim);
            }
            else if ((waited += Time.deltaTime) > 3f)
            {
                // In reach for 3 s without a start: step back for others a while.
                waited = 0f;
                lastUsed = behavior.clock - period / 2f;
            }
            else if (behavior.distance < min && waited < 1.5f)
            {
                behavior.Walk(-aim);
            }
            else if (!clear || behavior.cornered)
            {
                // Circles the target to get open ground behind and along the move.
                behavior.Walk(Behavior.Turn(aim, 1f));
            }
            else if (current == null && opener.Ready)
            {
                Begin(behavior, 1);
                waited = 0f;
                behavior.primary = !secondaryFirst;
                behavior.secondary = secondaryFirst;
            }
            return;
        }

        float time = behavior.clock - stepStart;
        if (step == 1)
        {
            bool started = current == opener || charged && current == unit.PrimaryChargedAction;
            if (!started && !opener.Ready)
            {
                // Began and ended within one frame (a hit can end an action at once).
                Finish(behavior, move == Move.Tap || move == Move.Secondary);
                return;
            }
            bool holding = started && (charged ? current != unit.PrimaryChargedAction : !secondaryFirst && time < hold);
            if (!started && time > 0.3f || holding && time > 3f)
            {
                // Not started (stunned) or stuck.
                step = 0;
                return;
            }
            if (!started || holding)
            {
                behavior.primary = !secondaryFirst;
                behavior.secondary = secondaryFirst;
                return;
            }
            if (move < Move.PrimaryCombo)
            {
                Finish(behavior, current == Last(unit));
                return;
            }
            Begin(behavior, 2);
            time = 0f;
        }

        if (current == Last(unit) || current == null && time > 0.25f || time > 3f)
        {
            Finish(behavior, current == Last(unit));
            return;
        }
        // Pressed in pulses of 0.1 s while the first action runs, so a missed edge gets another.
        bool press = current != null && (int)(time * 10f) % 2 == 0;
        behavior.aimDirection = reverse ? -facing : facing;
        behavior.primary = press && move == Move.PrimaryCombo;
        behavior.secondary = press && move != Move.PrimaryCombo;
    }

    private void Begin(Behavior behavior, int step)
    {
        this.step = step;
        stepStart = behavior.clock;
    }

    private void Finish(Behavior behavior, bool used)
    {
        step = 0;
        if (used)
        {
            lastUsed = behavior.clock;
        }
    }

    private Action Opener(ActionUnit unit)
    {
        return move == Move.Secondary || move == Move.PrimaryCombo ? unit.SecondaryAction : unit.PrimaryAction;
    }

    private Action Last(ActionUnit unit)
    {
        switch (move)
        {
            case Move.Tap: return unit.PrimaryAction;
            case Move.Charge: return unit.PrimaryChargedAction;
            case Move.Secondary: return unit.SecondaryAction;
            case Move.PrimaryCombo: return unit.PrimaryCombo;
            case Move.SecondaryCombo: return unit.SecondaryCombo;
            default: return unit.SecondaryChargedCombo;
        }
    }
}
