using UnityEngine;

/// <summary>
/// Counts down from its duration; done once the time runs out or it is completed.
/// </summary>
public class Timer
{
    private float duration;
    private float remaining;
    public bool done;

    public Timer(float duration) : this(duration, duration)
    {
    }

    /// <summary>
    /// remaining: the time left that a new timer starts with; 0 makes it start done.
    /// </summary>
    public Timer(float duration, float remaining)
    {
        this.duration = duration;
        this.remaining = remaining;
        done = remaining <= 0f;
    }

    /// <summary>
    /// Restarts from the full duration. With onlyWhenDone (the default) a running timer keeps
    /// running; false restarts it whatever its state.
    /// </summary>
    public void Activate(bool onlyWhenDone = true)
    {
        if (done || !onlyWhenDone)
        {
            remaining = duration;
            done = remaining <= 0f;
        }
    }

    public void Complete()
    {
        remaining = 0f;
        done = true;
    }

    public void TimerUpdate()
    {
        TimerUpdate(Time.deltaTime);
    }

    public void TimerUpdate(float seconds)
    {
        remaining -= seconds;
        done = remaining <= 0f;
    }
}
