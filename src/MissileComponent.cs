/// <summary>
/// A piece of a missile's behaviour. The Missile calls these hooks; each does nothing by default.
/// </summary>
public abstract class MissileComponent
{
    public virtual void OnLaunch(Missile missile) { }

    /// <summary>
    /// The missile hit one of its caster's enemies on its way.
    /// </summary>
    public virtual void OnHit(Missile missile, Unit target) { }

    /// <summary>
    /// The missile's flight is over (range covered, or ended early), before it goes back to its
    /// pool.
    /// </summary>
    public virtual void OnFinish(Missile missile) { }

    public static implicit operator MissileComponent[](MissileComponent component)
    {
        return new MissileComponent[] { component };
    }
}
