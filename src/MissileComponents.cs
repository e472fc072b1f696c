using UnityEngine;

/// <summary>
/// Applies its effects to what the missile hits: Impact on the hit, Persist each frame of the
/// flight after it, Finish once when the flight ends.
/// </summary>
public class EffectBasedMissileComponent : MissileComponent
{
    private ActionEffect[] effects;

    public EffectBasedMissileComponent(params ActionEffect[] effects)
    {
        this.effects = effects;
    }

    public static implicit operator EffectBasedMissileComponent(ActionEffect[] effects)
    {
        return new EffectBasedMissileComponent(effects);
    }

    public override void OnHit(Missile missile, Unit target)
    {
        EffectSource source = missile.Source(this);
        foreach (ActionEffect e in effects)
        {
            e.Impact(source, target);
        }
    }

    public void Persist(Missile missile)
    {
        EffectSource source = missile.Source(this);
        foreach (Unit u in missile.HitUnits)
        {
            foreach (ActionEffect e in effects)
            {
                e.Persist(source, u);
            }
        }
    }

    public override void OnFinish(Missile missile)
    {
        EffectSource source = missile.Source(this);
        foreach (ActionEffect e in effects)
        {
            e.Finish(source, missile.HitUnits);
        }
    }
}

/// <summary>
/// Launches a missile from its pool when its stage starts, along the action's facing turned by
/// angleOffset (degrees): from placementTransform when startAttached, else offset ahead of the
/// caster; effectSpawnPoint, when given, is where the missile's visual starts. addTargetingFeedback
/// has no use here.
/// </summary>
public class LaunchMissileComponent : ActionComponent
{
    private ActionUnit caster;
    private ObjectPool<Missile> pool;
    private MissileComponent[] components;
    private float speed;
    private float range;
    private float offset;
    private bool startAttached;
    private bool applyFriction;
    private Transform placementTransform;
    private float angleOffset;
    private Transform effectSpawnPoint;
    private Missile lastMissile;

    public LaunchMissileComponent(ActionUnit caster, ObjectPool<Missile> pool, MissileComponent[] components, float speed, float range, float offset, bool startAttached = false, bool applyFriction = false, Transform placementTransform = null, float angleOffset = 0, bool addTargetingFeedback = false, Transform effectSpawnPoint = null)
    {
        this.caster = caster;
        this.pool = pool;
        this.components = components;
        this.speed = speed;
        this.range = range;
        this.offset = offset;
        this.startAttached = startAttached;
        this.applyFriction = applyFriction;
        this.placementTransform = placementTransform;
        this.angleOffset = angleOffset;
        this.effectSpawnPoint = effectSpawnPoint;
    }

    public override void OnStageStart(Action action)
    {
        Vector3 direction = Quaternion.Euler(0, angleOffset, 0) * caster.actionFacing;
        Vector3 position = startAttached && placementTransform ? placementTransform.position : caster.Get2DPosition() + direction * offset;
        position.y = 0;
        lastMissile = pool.Give();
        lastMissile.SetProperties(caster, action, components, speed, range, startAttached, applyFriction);
        lastMissile.Launch(position, direction);
        if (effectSpawnPoint)
        {
            lastMissile.GetVisualRoot().position = effectSpawnPoint.position;
        }
    }

    /// <summary>
    /// A missile stopped early (a grapple hit) that its owner has not recycled by the action's end
    /// goes back now.
    /// </summary>
    public override void OnActionEnd(Action action)
    {
        if (lastMissile && lastMissile.gameObject.activeSelf && lastMissile.Stopped)
        {
            lastMissile.Recycle();
        }
    }

    public Missile GetLastMissile()
    {
        return lastMissile;
    }
}

/// <summary>
/// Tells whether the latest flight hit anything.
/// </summary>
public class MissileTrackHitComponent : MissileComponent
{
    private bool hit;

    public override void OnLaunch(Missile missile)
    {
        hit = false;
    }

    public override void OnHit(Missile missile, Unit target)
    {
        hit = true;
    }

    public bool HitAny()
    {
        return hit;
    }
}

/// <summary>
/// On a hit the hook stops where it is (its owner recycles it), the recoil move is set to pull the
/// caster there in `time`, and the trigger moves the action on to the recoil.
/// </summary>
public class GrappleComponent : MissileComponent
{
    private MoveComponent recoil;
    private ITrigger trigger;
    private float time;

    public GrappleComponent(MoveComponent recoil, ITrigger trigger, float time)
    {
        this.recoil = recoil;
        this.trigger = trigger;
        this.time = time;
    }

    public override void OnHit(Missile missile, Unit target)
    {
        recoil.speed = Vector3.Distance(missile.caster.Get2DPosition(), missile.transform.position) / time;
        recoil.time = time;
        missile.Stop();
        trigger.Trigger();
    }
}

/// <summary>
/// Where the missile lands an effect appears; `delay` seconds later the caster's enemies within
/// the area there are damaged and pushed away from that point.
/// </summary>
public class DelayedExplosionMissileComponent : MissileComponent
{
    private ObjectPool<AnimatedEffect> pool;
    private DamageEffect damage;
    private float delay;
    private ISearchArea area;

    public DelayedExplosionMissileComponent(ObjectPool<AnimatedEffect> pool, int damage, DamageEffect.Push push, float delay, ISearchArea area, bool showSplats)
    {
        this.pool = pool;
        this.damage = new DamageEffect(new DamageEffect.Push(push.amount, DamageEffect.PushType.Radial), damage);
        this.delay = delay;
        this.area = area;
    }

    public override void OnFinish(Missile missile)
    {
        EffectSource source = missile.Source(this);
        pool.Give().transform.position = source.location;
        missile.Delay(delay, () =>
        {
            foreach (Unit u in area.FindUnits(source.location, source.direction))
            {
                if (source.caster.IsAgainst(u))
                {
                    damage.Impact(source, u);
                }
            }
        });
    }
}

/// <summary>
/// In its stage the caster runs at `speed` to the launcher's last missile while it is out; on
/// reaching it the missile is eaten (recycled), the effect applied to the caster, and the action
/// moves past the stage. With no missile out the stage ends at once.
/// </summary>
public class EatMissileComponent : ActionComponent
{
    private ActionUnit caster;
    private LaunchMissileComponent launcher;
    private float speed;
    private ActionEffect effect;

    public EatMissileComponent(ActionUnit caster, LaunchMissileComponent launcher, float speed, ActionEffect effect)
    {
        this.caster = caster;
        this.launcher = launcher;
        this.speed = speed;
        this.effect = effect;
    }

    public override void OnStageUpdate(Action action, float time, float duration)
    {
        Missile missile = launcher.GetLastMissile();
        if (!missile || !missile.gameObject.activeSelf)
        {
            action.AdvanceStage(1);
            return;
        }
        Vector3 toMissile = missile.transform.position - caster.Get2DPosition();
        toMissile.y = 0;
        if (toMissile.magnitude <= caster.GetCollisionAgent().GetColliderRadius() + missile.radius)
        {
            effect.Impact(missile.Source(this), caster);
            missile.Recycle();
            action.AdvanceStage(1);
            return;
        }
        caster.transform.position += toMissile.normalized * Mathf.Min(speed * Time.deltaTime, toMissile.magnitude);
    }
}
