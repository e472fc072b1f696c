/*
 * Moves a pooled potato toward a point targetHeight above its bound unit while a 1.05 s channel
 * timer runs. When the timer finishes, it either adds the buff and then orbits the unit, or, if
 * the matching buff is already at max stacks, leaves the unit's list and recycles itself. Update
 * does nothing until BindToUnit sets a target, and binding requires a Blueberry.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffPotato : PooledObject
{
    private static float channelDuration = 1.05f;

    private Timer channelTimer = new Timer(channelDuration);

    private Unit buffTarget = null;
    private Buff buff;
    private float time = 0;

    [SerializeField]
    private float targetHeight = 2;
    [SerializeField]
    private float flightSpeed = 1;

    [SerializeField]
    private float orbitRate = 1;
    [SerializeField]
    private float orbitRadius = 1;
    [SerializeField]
    private float orbitHeight = 1;
    [SerializeField]
    private float orbitLerpSpeed = 1;
    

    public void BindToUnit(Unit U, Buff B)
    {
	buffTarget = U;
	buff = B;

	transform.position = U.transform.position;

	channelTimer.Activate(false);

	((Blueberry)U).previewPotato = this;
    }


    private void Update()
    {
	if (buffTarget == null)
	{
	    return;
	}

	time += Time.deltaTime;

	if (channelTimer.done)
	{
	    Vector3 targetPosition = buffTarget.Get2DPosition() + new Vector3(
		orbitRadius * Mathf.Cos(time * orbitRate),
		orbitHeight,
		orbitRadius * Mathf.Sin(time * orbitRate));


	    transform.position = Vector3.MoveTowards(transform.position, targetPosition, orbitLerpSpeed * Time.deltaTime);
	}
	else
	{
	    channelTimer.TimerUpdate();

	    Vector3 targetPosition = buffTarget.Get2DPosition() + Vector3.up * targetHeight;
	    transform.position = Vector3.MoveTowards(transform.position, targetPosition, flightSpeed * Time.deltaTime);
	    if (channelTimer.done)
	    {
		Buff b = buffTarget.GetBuff(this.buff);
		if (b == null || b.stackCount < b.maxStackCount)
		{
		    buffTarget.AddBuff(buff);
		    ((Blueberry)buffTarget).previewPotato = null;

		    List<BuffPotato> potatoList = ((Blueberry)buffTarget).potatoes;
		    if (potatoList.Count > 1)
		    {
			// Starts the orbit 2π/3 radians ahead of the second-to-last potato in the list. With
			// orbitRate 1 that is about 2.09 s of time offset.
			time = potatoList[potatoList.Count - 2].time + 2 * Mathf.PI / 3 / orbitRate;
		    }
		}
		else
		{
		    ((Blueberry)buffTarget).potatoes.Remove(this);
		    this.Recycle();
		}
	    }
	    
	}
    }
}
