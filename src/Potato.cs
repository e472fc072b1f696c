/*
 * Potato is a short-lived pooled unit with a Missile component. It emerges and dies when its
 * 5-second lifetime runs out, unless it is hit first. A hit with no damage visual, while it is
 * alive, turns off its collisions and launches it along the hit velocity as a missile that deals 1
 * damage with a radial push of 15, credited to the hitter.
 */
using UnityEngine;

[RequireComponent(typeof(Missile))]
public class Potato : Unit {
	/// <summary>
	/// Passed to the missile as its launch distance.
	/// </summary>
	public static float launchDistance = 8;
	private static float launchSpeed = 30;
	/// <summary>
	/// Counted down by frame time in OnUpdate.
	/// </summary>
	private Timer lifetimeTimer = new Timer(5);

	/// <summary>
	/// Shared by every potato. It is passed to the missile's DamageEffect.
	/// </summary>
	private static LoseScreen.TextInfo potatoMethod = new LoseScreen.TextInfo("fired a potato at you", new Color(0.75f, 0.75f, 0));

	// Used to launch the potato
	private Missile missile;

	protected override void OnFirstTimeLoadForPlay () {
		base.OnFirstTimeLoadForPlay();

		// Cached once and reused by every later load, recycle and launch.
		missile = GetComponent<Missile>();
		// A 0.25 Timer whose second argument is 0.
		deathTimer = new Timer(0.25f, 0);
		canGiveTransferCharge = false;
	}

	protected override void OnLoadForPlay () {
		base.OnLoadForPlay();
	
		// A launch turns collisions off, so each load turns them back on.
		GetCollisionAgent().detectCollisions = true;
		missile.enabled = false;
		// Arms the 5-second lifetime at every load.
		lifetimeTimer.Activate(false);
	
		animations.SetTrigger("Emerge");
	}

	protected override void OnUpdate () {
		base.OnUpdate();
	
		// The done check keeps Die from being called again once the timer has finished.
		if (!lifetimeTimer.done) {
			// Steps by frame time.
			lifetimeTimer.TimerUpdate(Time.deltaTime);
			if (lifetimeTimer.done) {
				Die();
			}
		}
	}

	/// <summary>
	/// Disables the missile so a recycled potato does not carry on flying.
	/// </summary>
	public override void OnRecycle () {
		base.OnRecycle();
		missile.enabled = false;
	}

	protected override bool OnDamage (int damage, LoseScreen.TextInfo actionTextInfo, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType) {
		// If the base refuses the damage, the potato does not launch.
		if (!base.OnDamage(damage, actionTextInfo, caster, parryable, velocity, damageType)) {
			// If we couldn't damage the potato, return
			return false;
		}

		// Player caused damage
		if (!dead && damageType == DamageEffect.DamageVisualType.None) {
			// Collisions are off while it flies as a missile.
			GetCollisionAgent().detectCollisions = false;
			missile.enabled = true;

			missile.SetProperties(caster, null, new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(15, DamageEffect.PushType.Radial), 1, DamageEffect.DamageVisualType.None, false, potatoMethod)), launchSpeed, launchDistance, false, false);

			// Launches from the current 2D position along the normalized hit velocity.
			missile.Launch(Get2DPosition(), velocity.normalized);
		}

		// Returns true once the base accepted the damage, whether or not a launch happened.
		return true;
	}
}
