/*
 * Splat whose every phase fills from 0 to 1: each phase change resets _FillAmount to 0 with that
 * phase's texture, and PhaseUpdate sets it to current/max.
 */
using UnityEngine;

public class SimpleFilledAttackSplat : Splat
{
    public override void OnGive()
    {
        base.OnGive();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_FillAmount", 0f);
        block.SetTexture("_MainTex", phaseSprites[0].texture);
        sr.SetPropertyBlock(block);
    }

    protected override void OnAdvancePhase()
    {
        base.OnAdvancePhase();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_FillAmount", 0f);
        block.SetTexture("_MainTex", phaseSprites[PhaseIndex].texture);
        sr.SetPropertyBlock(block);
    }

    public override void PhaseUpdate(float current, float max)
    {
        // A fresh block is built on every call, so the texture is written again along with the
        // fill; for example current 1.5 and max 3 give 0.5.
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_FillAmount", current / max);
        block.SetTexture("_MainTex", phaseSprites[PhaseIndex].texture);
        sr.SetPropertyBlock(block);
    }
}
