using UnityEngine;

/// <summary>
/// Wraps the unit's Animator: upper = layer 0 (upper body), false = layer 1 (legs). A leg
/// layer's speed float is the name + "Legs".
/// </summary>
public class UnitAnimations : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Sets the speed float so that the animation plays in the given seconds.
    /// </summary>
    public void SetAnimationTime(string name, float seconds, bool upper = true)
    {
        animator.SetFloat(upper ? name : name + "Legs", 1f / seconds);
    }

    public void SwitchTo(string state, bool upper = true)
    {
        animator.Play(state, upper ? 0 : 1);
    }

    public void ToggleBool(string name, bool value)
    {
        animator.SetBool(name, value);
    }

    public void SetTrigger(string name)
    {
        animator.SetTrigger(name);
    }
}
