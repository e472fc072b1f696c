/*
 * Pear assembles its actions once on first load from timed stages of search, move, animation and
 * effect components: a primary that walks forward while channeling a near and a far rectangle and
 * deals more damage to targets both hit, a half-circle sweep shared by two actions, a missile shot
 * while stepping back, a combo that eats that missile to heal, and a jump slam. The instance
 * timing fields drive both the stages and SetAnimationTimes, so editing one changes both.
 * DangerRange reads the live move components to size the current threat.
 */
using UnityEngine;
using AI;

public class Pear : ActionUnit {
	/* PROPERTIES */
	#region Properties

		/* Primary Charged Attack */
		// Time spent animating before the attack hits
		private float sweepReadyTime = 0.33f;
		// Time after that until the action ends
		private float sweepAttackTime = 0.2f;

		// How far the primary charged attack stays out
		private static float primaryChargedOffsetDist = 0.25f;

		/* Combo */
		private float primaryComboMoveTime = 0.33f;
		/// <summary>
		/// Of the combo fields, only primaryComboMoveTime is read in the code shown, in
		/// SetAnimationTimes.
		/// </summary>
		public static float primaryComboMoveDistance	= 3.125f;

		/* Primary Attack */

		// Distance attack is from entity on release
		private static float primaryOffsetDist = 0.5f;

		/// <summary>
		/// With primaryTravelSpeed 10.5 this gives primaryTravelDistance = 0.08866667 * 10.5 ≈
		/// 0.931.
		/// </summary>
		private static float primaryTravelTime = 0.08866667f;
		//Speed of primary attack before going charged
		private static float primaryTravelSpeed = 10.5f;
		//Distance of primary attack before going charged
		public static float primaryTravelDistance = primaryTravelTime * primaryTravelSpeed;
		//How close you need to get to an enemy to fling them back in the primary attack
		private static float attackWidth = 1.66f;
		/// <summary>
		/// Length of both primary rectangles. DangerRange adds it to the offset and remaining move.
		/// </summary>
		private static float attackLength = 2f;

		// Total time channeling the attack (not including finishing the attack)
		public static float primaryChannelTime = 0.6f;
		/// <summary>
		/// Split in half between the weak and strong execute stages, 0.1 each.
		/// </summary>
		private	float primaryExecuteTime = 0.2f;

		/* Special Attack */

		// Distance moved back during the special attack
		public static float secondaryMoveDistance = 2.5f;
		/// <summary>
		/// Missile speed passed to LaunchMissileComponent.
		/// </summary>
		public static float secondaryMissileSpeed = 15;
		/// <summary>
		/// Gives a backward speed of -(2.5 / 0.15) ≈ -16.67.
		/// </summary>
		private float secondaryMoveTime = 0.15f;
		// Delay before spawning the missile
		private float secondaryDelay = 0.25f;


		/* Combo */

		// How far she starts behind her final position
		public static float secondaryComboOffsetDist = 3.5f;
		/// <summary>
		/// Length of the first combo stage, which plays the jump animations before the leap.
		/// </summary>
		private float secondaryComboPrepareTime = 0.2f;
		/// <summary>
		/// Over 0.33 this is a jump speed of about 12.12.
		/// </summary>
		public static float secondaryComboJumpDistance = 4;
		private float secondaryComboJumpTime = 0.33f;
		/// <summary>
		/// Length of the slam stage. FinishJump is delayed by this minus 0.01.
		/// </summary>
		private float secondaryComboExecuteTime = 0.1f;
		/// <summary>
		/// Knockback radius. The damage circle uses half of it, 1.25.
		/// </summary>
		public static float secondaryComboRadius = 2.5f;
		
	#region Charged Attack Stuff
		// radius of sweep circle
		public static float sweepRadius = 4f;
	#endregion

	#endregion /* PROPERTIES */

	/// <summary>
	/// Fields so DangerRange can query how much of each move remains.
	/// </summary>
	private MoveComponent primaryMoveComponent, jumpAction;

	/// <summary>
	/// Runs the base load first, then builds every action and enables the combos.
	/// </summary>
	protected override void OnFirstTimeLoadForPlay () {
		base.OnFirstTimeLoadForPlay();

		// Waits parryDuration, then moves at 10.5 for 0.0887.
		primaryMoveComponent = new MoveComponent(this, primaryTravelSpeed, primaryTravelTime, parryDuration, true, true, false);

		#region Primary Attack (Basic)

			// Near rectangle 1.66 by 2, placed 0.5 out and tied to the forward move.
			SearchChannelComponent normalSearchChannel = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplatDark", 5), new RectangularSearchArea(attackWidth, attackLength), new ActionPlacement(primaryOffsetDist, primaryMoveComponent));
			SearchHoldComponent normalSearchHold = new SearchHoldComponent(normalSearchChannel);
			// Records targets the weak execute hits, so the strong execute's condition can check
			// them.
			TargetTracker primaryTargetTracker = new TargetTracker();

			// Executes on hold until release
			SearchExecuteComponent primaryWeakExecuteComponent = new SearchExecuteComponent(normalSearchHold, new DamageEffect(0, 1, DamageEffect.DamageVisualType.Squish), primaryTargetTracker, 1, true);

			// Same rectangle placed 0.5 * 5 = 2.5 out. It channels only in the second half of the
			// channel.
			SearchChannelComponent strongSearchChannel = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(attackWidth, attackLength), new ActionPlacement(primaryOffsetDist * 5, primaryMoveComponent));
			SearchHoldComponent strongSearchHold = new SearchHoldComponent(strongSearchChannel);

			// Executes at end of stage
			ActionEffect damageActionEffect = new ConditionalTargetEffect(
				new DamageEffect(0, 1, DamageEffect.DamageVisualType.None),
				new DamageEffect(0, 2, DamageEffect.DamageVisualType.Squish),
				(source, target, abilityLocation, targetLocation) => {
					// True when this target was already hit by primaryWeakExecuteComponent.
					// ConditionalTargetEffect uses this to choose between the 1-damage and the
					// 2-damage Squish effect.
					return primaryTargetTracker.HasTarget(primaryWeakExecuteComponent, target);
				}
			);
			// Shares primaryTargetTracker with the weak execute.
			ActionComponent primaryStrongExecuteComponent = new SearchExecuteComponent(strongSearchHold, damageActionEffect, primaryTargetTracker, 1, true);

			// Shakes -3.5 vertically with a 0.05 parameter, in the final stage.
			ActionComponent screenShake					= new ScreenShakeComponent(new Vector3(0, -3.5f), 0.05f);
			
			AnimationTriggerComponent primaryChannelAnimation = new AnimationTriggerComponent(this, "Channel");
			AnimationTriggerComponent primaryWalkAnimation = new AnimationTriggerComponent(this, "Walk", false);
			// Idle fires after primaryTravelTime, when the forward move ends.
			AnimationTriggerComponent primaryIdleAnimation = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);
			AnimationTriggerComponent primaryExecuteAnimation = new AnimationTriggerComponent(this, "Attack");

			// Cooldown 0.85, two channel halves of 0.3, a hold over both areas, then two 0.1
			// executes: weak with the Attack animation, then strong with the shake.
			PrimaryAction = new Action(this, 0,
				new ActionStage(ActionStage.Type.Cooldown, 0.85f),
				new ActionStage(ActionStage.Type.Channel, primaryChannelTime/2, primaryMoveComponent, normalSearchChannel, primaryChannelAnimation, primaryWalkAnimation, primaryIdleAnimation),
				// Expands if you held it
				new ActionStage(ActionStage.Type.Channel, primaryChannelTime/2, strongSearchChannel),
				new ActionStage(ActionStage.Type.Hold, 1, normalSearchHold, strongSearchHold),
				// Executes as soon as you release
				new ActionStage(ActionStage.Type.Execute, primaryExecuteTime/2, primaryWeakExecuteComponent, primaryExecuteAnimation, true),
				new ActionStage(ActionStage.Type.Execute, primaryExecuteTime/2, primaryStrongExecuteComponent, screenShake, true)
			);
		#endregion /* Primary Attack (Basic) */


		#region Primary Charged Attack (Combo)
			// Determines the animation time
			AnimationTriggerComponent primaryChargedAnimation = new AnimationTriggerComponent(this, "Sweep");
			// Sticks out enemies
			SearchExecuteComponent primaryChargedSearch = new SearchExecuteComponent(this, new ObjectPool<Splat>("RadialAttackSplat180", 5), new SectorSearchArea(sweepRadius, Mathf.PI), new ActionPlacement(primaryChargedOffsetDist), null, null, 0, false);
			// Damages them
			SearchExecuteComponent primaryChargedDamage = new SearchExecuteComponent(primaryChargedSearch, new DamageEffect(20, 1), null, 1, true);
			// 0.33 of Sweep animation while the sector (radius 4, angle π, offset 0.25) is placed,
			// then 0.2 dealing 1 damage with push 20.
			PrimaryChargedAction = new Action(this, 0,
				new ActionStage(ActionStage.Type.Execute, sweepReadyTime, primaryChargedSearch, primaryChargedAnimation),
				new ActionStage(ActionStage.Type.Execute, sweepAttackTime, primaryChargedDamage, true)
			);

		#endregion /* Primary Charged Attack (Combo) */


		#region Secondary Attack (Special)
			//Determines the animation time, and contains a delay when it is time to animate the primary's execution.
			AnimationTriggerComponent secondaryMissileAnimation = new AnimationTriggerComponent(this, "Missile", false);

			// Missile explosion
			MissileComponent[] secondaryMissileEffects = new MissileComponent[] {
				new DelayedExplosionMissileComponent(new ObjectPool<AnimatedEffect>("PearSecondaryMissileImpact", 5), 0, 17, 0.05f, new CircularSearchArea(1.5f), false)
			};

			//Launch a missile.
			LaunchMissileComponent secondaryMissileComponent = new LaunchMissileComponent(this,
				new ObjectPool<Missile>("PearSecondaryMissile", 5),
				secondaryMissileEffects,
				secondaryMissileSpeed,
				8,
				0.9f
			);

			//She also moves backwards during this animation.
			ActionComponent secondaryAttackMove = new MoveComponent(this, -(secondaryMoveDistance / secondaryMoveTime), secondaryMoveTime, 0, true, false);

			// Cooldown 3, then a 0.25 delay while the Missile animation plays, then 0.15 launching
			// the missile and stepping back.
			SecondaryAction = new Action(this, 0,
				new ActionStage(ActionStage.Type.Cooldown, 3),
				new ActionStage(ActionStage.Type.Execute, secondaryDelay, secondaryMissileAnimation),
				new ActionStage(ActionStage.Type.Execute, secondaryMoveTime, secondaryMissileComponent, secondaryAttackMove)
			);
		#endregion /* Secondary Attack (Special) */


		#region Primary Combo Attack (Combo)
			// Eats the secondary missile, healing
			EatMissileComponent eatMissileComponent = new EatMissileComponent(this, secondaryMissileComponent, 40, new HealEffect(1));

			// A 1000-long stage that eats the secondary missile for a HealEffect of 1, with
			// falling disabled throughout.
			PrimaryCombo = new Action(this, 180,
				new ActionStage(ActionStage.Type.Execute, 1000, eatMissileComponent, new DisableFallingComponent(this))
			);
		#endregion /* Primary Combo Attack (Combo) */


		#region Secondary Charged Attack (Combo)
			// Determines the animation time
			AnimationTriggerComponent secondaryChargedAnimatation = new AnimationTriggerComponent(this, "ReverseSweep", true);

			// Reuses the primary charged search and damage components, so the two sweeps share
			// area and damage and differ only in animation.
			SecondaryChargedCombo = new Action(this, 180,
				new ActionStage(ActionStage.Type.Execute, sweepReadyTime, primaryChargedSearch, secondaryChargedAnimatation),
				new ActionStage(ActionStage.Type.Execute, sweepAttackTime, primaryChargedDamage, true)
			);
		#endregion /* Secondary Charged Attack (Combo) */


		#region Secondary Combo Attack (Combo)
		/*
			jump forward and slam, damaging and knocking back nearby enemies
		*/
			//First, jumps towards your position slightly.
			jumpAction = new MoveComponent(this, secondaryComboJumpDistance / secondaryComboJumpTime, secondaryComboJumpTime);

			// Both circles are placed 3.5 out and follow jumpAction. The damage circle has radius
			// 1.25, the knockback circle 2.5.
			SearchChannelComponent comboJumpHit = new SearchChannelComponent(this, new ObjectPool<Splat>("CircularAttackSplat", 5), new CircularSearchArea(secondaryComboRadius / 2f), new ActionPlacement(secondaryComboOffsetDist, jumpAction));
			SearchChannelComponent comboJumpKnockback = new SearchChannelComponent(this, new ObjectPool<Splat>("CircularAttackSplatDark", 5), new CircularSearchArea(secondaryComboRadius), new ActionPlacement(secondaryComboOffsetDist, jumpAction));

			//Slams the ground, damaging nearby enemies
			
			TargetTracker comboTargetTracker = new TargetTracker(true, true);

			// Shares comboTargetTracker with the knockback execute.
			ActionComponent comboDamageSearch = new SearchExecuteComponent(comboJumpHit, new DamageEffect(0, 2, DamageEffect.DamageVisualType.Squish), comboTargetTracker, 1, true, SearchExecuteComponent.Type.Fixed);
			// Push 17 with 1 damage and the Knockup visual, through the same tracker.
			ActionComponent comboKnockbackSearch = new SearchExecuteComponent(comboJumpKnockback, new DamageEffect(17, 1, DamageEffect.DamageVisualType.Knockup), comboTargetTracker, 1, true);
			
			ActionComponent	cancelTriggerComponent = new JumpComponent(this, 3);
			ActionComponent screenShakeComponent	= new ScreenShakeComponent(new Vector3(0, -8f)); 
			// Invulnerability lasts exactly secondaryComboJumpTime, the jump stage's length.
			ActionComponent stopDamageComponent = new AddInvulnerabilityComponent(this, secondaryComboJumpTime); 
			
			AnimationTriggerComponent comboUpAnimation = new AnimationTriggerComponent(this, "Jump");
			// Same Jump trigger as comboUpAnimation, but with false.
			AnimationTriggerComponent comboDownAnimation = new AnimationTriggerComponent(this, "Jump", false);
			AnimationTriggerComponent comboEndAnimation = new AnimationTriggerComponent(this, "FinishJump", true, secondaryComboExecuteTime - 0.01f);

			// Stages: prepare 0.2, a 0.33 jump with invulnerability and both searches channeling,
			// then a 0.1 slam with both executes, FinishJump and shake -8.
			SecondaryCombo = new Action(this, 0,
				new ActionStage(ActionStage.Type.Execute, secondaryComboPrepareTime, comboDownAnimation, comboUpAnimation),
				new ActionStage(ActionStage.Type.Execute, secondaryComboJumpTime, jumpAction, cancelTriggerComponent, stopDamageComponent, comboJumpHit, comboJumpKnockback),
				new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteTime, comboDamageSearch, comboKnockbackSearch, comboEndAnimation, screenShakeComponent, true)
			);

		#endregion /* Secondary Combo Attack (Combo) */

		// These flags make the combo actions available to the unit.
		usePrimaryCombo = true;
		useSecondaryCombo = true;
		useSecondaryChargedCombo = true;
	}

	/// <summary>
	/// Each duration is divided by ActionHaste. The jump speeds use the mean of the jump and
	/// prepare times: (0.33 + 0.2) / 2 = 0.265 before haste. Some keys are set twice, the second
	/// time with false.
	/// </summary>
	protected override void SetAnimationTimes () {
		animations.SetAnimationTime("ChannelSpeed", primaryChannelTime / ActionHaste);
		animations.SetAnimationTime("AttackSpeed", primaryExecuteTime / ActionHaste);
		animations.SetAnimationTime("MissileSpeed", secondaryDelay / ActionHaste, false);
		animations.SetAnimationTime("JumpSpeed", (secondaryComboJumpTime + secondaryComboPrepareTime) / 2 / ActionHaste);
		animations.SetAnimationTime("JumpAttackSpeed", (secondaryComboJumpTime + secondaryComboPrepareTime) / 2 / ActionHaste);
		animations.SetAnimationTime("JumpSpeed", secondaryComboPrepareTime / ActionHaste, false);
		animations.SetAnimationTime("BackRollSpeed", primaryComboMoveTime / ActionHaste);
		animations.SetAnimationTime("BackRollSpeed", primaryComboMoveTime / ActionHaste, false);
		animations.SetAnimationTime("SweepChannelSpeed", sweepReadyTime / ActionHaste);
		animations.SetAnimationTime("SweepAttackSpeed", sweepAttackTime / ActionHaste);
	}

	/// <summary>
	/// Gives the unit the enum of AI names that PearAI defines.
	/// </summary>
	void Start () {
		AINamesType = typeof(PearAI.Type);
	}

	/// <summary>
	/// Sizes the threat from offsets, reach and remaining move. The sweeps always return 0.25 + 4 =
	/// 4.25. Any other action returns 10000.
	/// </summary>
	public override float DangerRange () {
		if (CurrentAction == PrimaryAction) {
			// Remaining forward move plus 0.5 + 2.
			return primaryMoveComponent.GetRemainingMove() + primaryOffsetDist + attackLength;
		} else if (CurrentAction == SecondaryCombo || secondaryCombo) {
			// Remaining jump plus 3.5 + 2.5.
			return jumpAction.GetRemainingMove() + secondaryComboOffsetDist + secondaryComboRadius;
		} else if (CurrentAction == PrimaryChargedAction || CurrentAction == SecondaryChargedCombo) {
			return primaryChargedOffsetDist + sweepRadius;
		}
		return 10000; // Unlisted action
	}

	/// <summary>
	/// The built AI becomes defaultInput.
	/// </summary>
	protected override void CreateAI () {
		defaultInput = PearAI.CreateAI(this, AIType);
	}
}
