using UnityEngine;

/// <summary>
/// Passes another input through, except that the aim turns toward the base aim at a limited rate.
/// </summary>
public class EasedInputSource : InputSource
{
    /// <summary>
    /// Radians per second.
    /// </summary>
    private const float turnSpeed = 10f;
    private InputSource baseInput;
    private Vector3 aim;

    public EasedInputSource(InputSource baseInput)
    {
        this.baseInput = baseInput;
    }

    public InputSource GetBaseInput()
    {
        return baseInput;
    }

    public override void UpdateInput()
    {
        baseInput.UpdateInput();
        moveDirection = baseInput.moveDirection;
        primary = baseInput.primary;
        secondary = baseInput.secondary;
        Vector3 goal = baseInput.aimDirection;
        float step = turnSpeed * Time.deltaTime;
        if (goal != Vector3.zero)
        {
            // The sign of the flat cross product tells which way is shorter.
            aim = aim == Vector3.zero || Vector3.Dot(aim, goal) >= Mathf.Cos(step) ? goal
                : Behavior.Turn(aim, aim.z * goal.x - aim.x * goal.z >= 0f ? step : -step);
        }
        aimDirection = goal == Vector3.zero ? goal : aim;
    }
}

/// <summary>
/// Each frame picks the target, scores every strategy (0 to 1) and lets the best one set the input.
/// </summary>
public class Behavior : InputSource
{
    public ActionUnit unit;
    /// <summary>
    /// Nearest living enemy fighter, or null.
    /// </summary>
    public ActionUnit enemy;
    /// <summary>
    /// Nearest living enemy that is not a fighter (a potato), or null.
    /// </summary>
    public Unit potato;
    /// <summary>
    /// The enemy; a potato when there is no enemy or when the driving strategy wants one.
    /// </summary>
    public Unit target;
    public float distance;
    /// <summary>
    /// The ground ends within 8 units behind the unit (seen from the target), where a push could
    /// throw it off.
    /// </summary>
    public bool cornered;
    /// <summary>
    /// Seconds of play since the behavior started.
    /// </summary>
    public float clock;

    private Strategy[] strategies;
    private float[] scores;
    private Strategy current;
    private Unit tracked;
    private Vector3 trackedPosition;
    private Vector3 enemyVelocity;

    public Behavior(ActionUnit unit, params Strategy[] strategies)
    {
        this.unit = unit;
        this.strategies = strategies;
    }

    public Strategy[] GetStrategies()
    {
        return strategies;
    }

    public float[] GetLastScores()
    {
        return scores;
    }

    public override void UpdateInput()
    {
        clock += Time.deltaTime;
        moveDirection = aimDirection = Vector3.zero;
        primary = secondary = false;
        if (scores == null)
        {
            scores = new float[strategies.Length];
        }

        Vector3 position = unit.Get2DPosition();
        enemy = null;
        potato = null;
        foreach (Unit u in Object.FindObjectsOfType<Unit>())
        {
            if (!u.LoadedForPlay || u.dead || !unit.IsAgainst(u))
            {
                continue;
            }
            float d = Vector3.Distance(position, u.Get2DPosition());
            if (u is ActionUnit fighter)
            {
                if (enemy == null || d < Vector3.Distance(position, enemy.Get2DPosition()))
                {
                    enemy = fighter;
                }
            }
            else if (potato == null || d < Vector3.Distance(position, potato.Get2DPosition()))
            {
                potato = u;
            }
        }

        if (enemy != tracked)
        {
            tracked = enemy;
            enemyVelocity = Vector3.zero;
        }
        else if (enemy != null && Time.deltaTime > 0f)
        {
            enemyVelocity += ((enemy.Get2DPosition() - trackedPosition) / Time.deltaTime - enemyVelocity) * 0.2f;
        }
        if (enemy != null)
        {
            trackedPosition = enemy.Get2DPosition();
        }

        target = Pick(false);
        if (target == null)
        {
            System.Array.Clear(scores, 0, scores.Length);
            current = null;
            return;
        }
        distance = Vector3.Distance(position, target.Get2DPosition());

        int best = 0;
        float bestScore = -1f;
        for (int i = 0; i < strategies.Length; ++i)
        {
            scores[i] = strategies[i].Score(this);
            // The driving strategy keeps the lead unless another beats it by 0.1.
            float score = scores[i] + (strategies[i] == current ? 0.1f : 0f);
            if (score > bestScore)
            {
                best = i;
                bestScore = score;
            }
        }
        current = strategies[best];
        target = Pick(current.wantsPotato);
        distance = Vector3.Distance(position, target.Get2DPosition());
        cornered = !Pathing.DirectPathHasNoHoles(position, position - Toward(target.Get2DPosition()) * 8f, unit.GetCollisionAgent().GetColliderRadius());
        current.Act(this);
    }

    public Unit Pick(bool wantsPotato)
    {
        return wantsPotato && potato != null || enemy == null ? potato : enemy;
    }

    /// <summary>
    /// Where the target will be after this many seconds, if the enemy keeps its pace.
    /// </summary>
    public Vector3 Predict(float seconds)
    {
        return target.Get2DPosition() + (target == enemy ? enemyVelocity * seconds : Vector3.zero);
    }

    public Vector3 Toward(Vector3 point)
    {
        return (point - unit.Get2DPosition()).normalized;
    }

    /// <summary>
    /// True while the enemy's action runs and the unit stands (or, after the enemy moves for this
    /// many seconds, will stand) within its DangerRange.
    /// </summary>
    public bool Danger(float seconds)
    {
        return enemy != null && enemy.CurrentAction != null
            && Vector3.Distance(unit.Get2DPosition(), enemy.Get2DPosition()) - enemyVelocity.magnitude * seconds
            < enemy.DangerRange() + unit.GetCollisionAgent().GetColliderRadius();
    }

    /// <summary>
    /// Walks along the direction, or the nearest turn of it by steps of 45 degrees whose next three
    /// units of path have ground under them; stands still when none has.
    /// </summary>
    public void Walk(Vector3 direction)
    {
        Vector3 position = unit.Get2DPosition();
        float radius = unit.GetCollisionAgent().GetColliderRadius();
        for (int i = 0; i < 8 && direction != Vector3.zero; ++i)
        {
            Vector3 turned = Turn(direction.normalized, (i + 1) / 2 * (i % 2 == 0 ? 0.25f : -0.25f) * Mathf.PI);
            if (Pathing.DirectPathHasNoHoles(position, position + turned * 3f, radius))
            {
                moveDirection = turned;
                return;
            }
        }
    }

    /// <summary>
    /// Rotates a flat vector about the vertical axis by the angle in radians.
    /// </summary>
    public static Vector3 Turn(Vector3 v, float angle)
    {
        float c = Mathf.Cos(angle);
        float s = Mathf.Sin(angle);
        return new Vector3(v.x * c + v.z * s, 0f, v.z * c - v.x * s);
    }
}
