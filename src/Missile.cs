using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A projectile that flies its range from where it was launched, hits each of its caster's enemies
/// on its way once, and tells its components; then it goes back to its pool. On a unit's object (a
/// hit potato) it flies only while enabled, and the unit dies when it lands.
/// </summary>
public class Missile : PooledObject, IParryable
{
    public float radius = 0.5f;
    [SerializeField]
    private Transform visualRoot;

    public ActionUnit caster;
    public Action action;
    public Vector3 direction;

    private MissileComponent[] components;
    private float speed;
    private float range;
    private float travelled;
    private bool applyFriction;
    private bool flying;
    private CircularSearchArea area;
    private float delay;
    private System.Action afterDelay;

    /// <summary>
    /// The units hit in the current flight.
    /// </summary>
    public List<Unit> HitUnits { get; } = new List<Unit>();

    /// <summary>
    /// The flight was ended early by Stop; the missile waits for its owner to recycle it.
    /// </summary>
    public bool Stopped => !flying && afterDelay == null;

    /// <summary>
    /// startAttached is the launcher's concern (where the missile starts); the flight is the same.
    /// </summary>
    public void SetProperties(ActionUnit caster, Action action, MissileComponent[] components, float speed, float range, bool startAttached, bool applyFriction)
    {
        this.caster = caster;
        this.action = action;
        this.components = components;
        this.speed = speed;
        this.range = range;
        this.applyFriction = applyFriction;
    }

    public void Launch(Vector3 position, Vector3 direction)
    {
        transform.position = position;
        transform.rotation = Quaternion.LookRotation(direction);
        this.direction = direction;
        travelled = 0;
        flying = true;
        afterDelay = null;
        HitUnits.Clear();
        area = new CircularSearchArea(radius);
        if (visualRoot)
        {
            visualRoot.gameObject.SetActive(true);
        }
        foreach (MissileComponent c in components)
        {
            c.OnLaunch(this);
        }
    }

    public Transform GetVisualRoot()
    {
        return visualRoot ? visualRoot : transform;
    }

    /// <summary>
    /// Where an effect applied by one of this missile's components comes from.
    /// </summary>
    public EffectSource Source(object component)
    {
        return new EffectSource { component = component, caster = caster, action = action, parryable = this, location = transform.position, direction = direction };
    }

    /// <summary>
    /// Ends the flight now (OnFinish). Stopped this way, the missile stays until its owner recycles it.
    /// </summary>
    public void Stop()
    {
        flying = false;
        foreach (MissileComponent c in components)
        {
            c.OnFinish(this);
        }
    }

    /// <summary>
    /// Called from OnFinish: the landed missile stays, its visual hidden, for `seconds`, then runs
    /// `then` and goes back.
    /// </summary>
    public void Delay(float seconds, System.Action then)
    {
        delay = seconds;
        afterDelay = then;
        if (visualRoot)
        {
            visualRoot.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (!flying)
        {
            if (afterDelay != null && (delay -= Time.deltaTime) <= 0)
            {
                afterDelay();
                afterDelay = null;
                Land();
            }
            return;
        }
        foreach (MissileComponent c in components)
        {
            (c as EffectBasedMissileComponent)?.Persist(this);
        }
        // With friction the speed falls linearly with the distance covered, to half at the range's end.
        float step = Mathf.Min(speed * (applyFriction ? 1 - travelled / range / 2 : 1) * Time.deltaTime, range - travelled);
        transform.position += direction * step;
        travelled += step;
        foreach (Unit u in area.FindUnits(transform.position, direction))
        {
            if (flying && caster.IsAgainst(u) && u.gameObject != gameObject && !HitUnits.Contains(u))
            {
                HitUnits.Add(u);
                foreach (MissileComponent c in components)
                {
                    c.OnHit(this, u);
                }
            }
        }
        if (flying && travelled >= range)
        {
            Stop();
            if (afterDelay == null)
            {
                Land();
            }
        }
    }

    private void Land()
    {
        Unit unit = GetComponent<Unit>();
        if (unit)
        {
            unit.Die();
        }
        else
        {
            Recycle();
        }
    }
}
