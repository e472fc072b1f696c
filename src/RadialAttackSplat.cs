/*
 * Two-stage splat: phase 0 uses a circular material whose _FillAmount grows from 0 to 1. On
 * entering phase 1 it switches to a radial material whose _Arc1 shrinks by angle as the phase goes
 * on.
 */
using UnityEngine;

public class RadialAttackSplat : Splat
{
    [SerializeField]
    Material radialFillMaterial;
    [SerializeField]
    Material circularFillMaterial;
    [SerializeField]
    float angle;

    public override void OnGive()
    {
        base.OnGive();
        // The block is cleared before the material is swapped, so overrides from an earlier
        // material or an earlier pooled use do not carry over.
        sr.SetPropertyBlock(null);
        sr.material = circularFillMaterial;
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_FillAmount", 0f);
        block.SetTexture("_MainTex", phaseSprites[0].texture);
        sr.SetPropertyBlock(block);
    }

    protected override void OnAdvancePhase()
    {
        base.OnAdvancePhase();
        if (PhaseIndex == 1)
        {
            sr.SetPropertyBlock(null);
            sr.material = radialFillMaterial;
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            // For example, angle 90 gives an _Angle of 45.
            block.SetFloat("_Angle", (180f - angle) / 2);
            block.SetFloat("_Arc1", 360);
            block.SetTexture("_MainTex", phaseSprites[PhaseIndex].texture);
            sr.SetPropertyBlock(block);
        }
    }

    public override void PhaseUpdate(float current, float max)
    {
        switch (PhaseIndex)
        {
            case 0:
                MaterialPropertyBlock block0 = new MaterialPropertyBlock();
                // The existing block is read first so _MainTex survives and only the fill changes.
                sr.GetPropertyBlock(block0);
                block0.SetFloat("_FillAmount", current / max);
                sr.SetPropertyBlock(block0);
                break;
            case 1:
            // Phase 2 shares the arc update and keeps the material and texture block set up on
            // entering phase 1.
            case 2:
                MaterialPropertyBlock block1 = new MaterialPropertyBlock();
                sr.GetPropertyBlock(block1);
                // For example, angle 90 halfway through gives 315, so the arc goes from 360 down
                // to 270.
                block1.SetFloat("_Arc1", 360 - angle * (current / max));
                sr.SetPropertyBlock(block1);
                break;
        }
    }
}
