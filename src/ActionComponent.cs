/// <summary>
/// A piece of a stage. The running Action calls these hooks; every hook does nothing by default.
/// </summary>
public abstract class ActionComponent
{
    /// <summary>
    /// The action that holds this component's stage is starting; called once for each component
    /// of every stage, before the first stage begins. Per-run state is reset here.
    /// </summary>
    public virtual void OnActionStart(Action action) { }

    /// <summary>
    /// The component's stage begins.
    /// </summary>
    public virtual void OnStageStart(Action action) { }

    /// <summary>
    /// Each frame while the stage runs: time since the stage began and the stage's length, both
    /// already divided by the caster's ActionHaste.
    /// </summary>
    public virtual void OnStageUpdate(Action action, float time, float duration) { }

    /// <summary>
    /// The stage ended: it ran its length, its hold was released, or it was advanced past.
    /// </summary>
    public virtual void OnStageFinish(Action action) { }

    /// <summary>
    /// The action ended, whichever way (finished, cut by a combo, stunned, unloaded); called once
    /// for each component of every stage, so that what a stage started is put back.
    /// </summary>
    public virtual void OnActionEnd(Action action) { }
}
