/*
 * Pooled effect that replays its starting animation on each reuse and recycles itself once that
 * base-layer state has finished.
 */
using UnityEngine;

public class AnimatedEffect : PooledObject
{
    [SerializeField]
    Animator anim;
    [SerializeField]
    string startingAnimation;

    public override void OnGive()
    {
        anim.Play(startingAnimation);
    }

    public void Update()
    {
        // normalizedTime passes 1 after one full play of the state, and the transition check keeps
        // a blend in progress from ending the effect early.
        if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f && !anim.IsInTransition(0))
        {
            Recycle();
        }
    }
}
