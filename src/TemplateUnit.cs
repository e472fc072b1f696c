/*
 * A bare ActionUnit subclass: load defers to the base and the other overrides are empty, apart
 * from the same fixed 10000 danger range Strawberry returns.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class TemplateUnit : ActionUnit
{
    protected override void OnFirstTimeLoadForPlay()
    {
        base.OnFirstTimeLoadForPlay();
    }

    protected override void SetAnimationTimes()
    {
    }

    // Start is called before the first frame update
    void Start()
    {

	}

    protected override void CreateAI()
    {

    }

    public override float DangerRange()
    {
        return 10000f;
    }
}
