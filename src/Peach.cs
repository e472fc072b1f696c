/*
 * Peach builds all of its attacks once, on first load, as timed stages of shared components: a
 * basic primary that searches a long rectangle while stepping with negative distance, a charged
 * version that lunges forward, a combo armed by a temporary buff, a shove, an asparagus missile
 * combo and a half-circle sweep. The static timing values feed the action stages,
 * SetAnimationTimes (scaled by ActionHaste) and the public AI range constants, so changing one
 * moves all three. DangerRange reads the live move components to report how far the current action
 * can still reach.
 */
using UnityEngine;
using AI;

public class Peach : ActionUnit {

	/* OBJECT ELEMENTS */
	#region Object Elements

		[SerializeField]
		private Transform asparagusMissileTransform;

		/// <summary>
		/// The primary combo draws caught targets to this transform with a LerpToTransformEffect
		/// whose second argument is 0.05.
		/// </summary>
		[SerializeField]
		private Transform asparagusTipTransform;

	#endregion /* OBJECT ELEMENTS */

	/* PROPERTIES */
	#region Properties

		/* Primary Attack */

		// Total time channeling the attack	(not including finishing the attack)
		public static float primaryChannelTime = 0.3f;
		/// <summary>
		/// Negative, the opposite sign to primaryChargedMoveDistance. Divided by primaryMoveTime it
		/// gives the conditional move a speed of -1.5 / 0.075 = -20. The hole check uses this same
		/// distance.
		/// </summary>
		public static float primaryMoveDistance = -1.5f;
		/// <summary>
		/// Also delays the Idle trigger by primaryMoveTime + parryDuration, so Idle fires when the
		/// step ends.
		/// </summary>
		private static float primaryMoveTime = 0.075f;
		// Length of attack
		public static float primaryLength = 5f;
		// Time between visual explosion and attack
		private static float primaryReadyTime = 0.2f;
		// Time between explosion and end of attack
		private static float primaryExecuteTime = 0.125f;
		// Distance attack placed away from entity
		private static float primaryOffsetDist = 0.5f;

		/// <summary>
		/// Used as the length of the Cooldown stage that starts PrimaryAction.
		/// </summary>
		private static float primaryCooldown = 0.8f;
		/// <summary>
		/// 5 - 1 = 4.
		/// </summary>
		public static float AIPrimaryRange = primaryLength - 1;

		// Width of the asparagus attacks
		private static float asparagusWidth = 0.625f;

		/// <summary>
		/// Kept as a field so GetPrimaryMoveRange can tell whether the conditional picked this move
		/// or the zero-speed fallback.
		/// </summary>
		private MoveComponent primaryMoveComponent;
		/// <summary>
		/// Also passed to the primary ActionPlacement, so the attack rectangle follows whichever
		/// move is active.
		/// </summary>
		private	ConditionalComponent primaryConditionalMoveComp;

		/* Combo */

		private static float primaryComboReadyTime = 0.3f;
		/// <summary>
		/// Length of the swing stage. It is also the StartFlip/Flip timing in SetAnimationTimes.
		/// </summary>
		private static float primaryComboSwingTime = 0.25f;
		private static float primaryComboSlamTime = 0.15f;
		private static float primaryComboSlamRadius = 2f;
		/// <summary>
		/// Negative offset for the circular slam search of radius 2.
		/// </summary>
		private static float primaryComboOffsetDist = -2.66f;

		/* Primary Secondary Combo */

		// Total time channeling the attack (not including finishing the attack)
		private static float secondaryComboChannelTime = 0.25f;
		/// <summary>
		/// Duration of the stage that launches the asparagus missile.
		/// </summary>
		private static float secondaryComboAttackTime = 0.15f;
		// Length of attack
		public static float secondaryComboLength = primaryLength + 3f;
		/// <summary>
		/// Over primaryExecuteTime this gives a lunge speed of 3.5 / 0.125 = 28.
		/// </summary>
		private static float primaryChargedMoveDistance = 3.5f;
		/// <summary>
		/// 4 + 3.5 = 7.5. DangerRange also returns this while SecondaryCombo runs.
		/// </summary>
		public static float AIPrimaryChargedRange = AIPrimaryRange + primaryChargedMoveDistance;

		/// <summary>
		/// Kept as a field so DangerRange can read its remaining move.
		/// </summary>
		private MoveComponent primaryChargedMoveComponent;

		/* Secondary Attack */

		private static float secondaryAttackLength = 3;
		/// <summary>
		/// Width of the shove's rectangular search. Its length is secondaryAttackLength.
		/// </summary>
		private static float secondaryAttackWidth = 1.5f;
		private static float secondaryAttackTime = 0.1f;
		private static float secondaryCooldown = 5f;
		public static float AISecondaryRange = secondaryAttackLength;
		/// <summary>
		/// 0.1 + 0.3 / 2 = 0.25.
		/// </summary>
		public static float AIPrimaryComboLeadTime = secondaryAttackTime + primaryComboReadyTime / 2f;

		/* Secondary Charged */

		// Time spent animating before the attack hits
		private static float secondaryChargedReadyTime = 0.25f;
		// Time after that until the action ends
		private static float secondaryChargedAttackTime = 0.25f;

		/* Combo */

		private	ExecuteOnTargetsComponent primaryComboExecute;
		/// <summary>
		/// An AdvanceStageTrigger created in OnFirstTimeLoadForPlay. Firing it moves the combo to
		/// its next stage.
		/// </summary>
		private ITrigger primaryComboSkipStageOnResponse;
		/// <summary>
		/// Shared with the slam's SearchExecuteComponent, so the attacker recorded by the buff is
		/// known to the slam.
		/// </summary>
		private TargetTracker slamTargetTracker;

		/// <summary>
		/// Set as OnDamageDelegate of the combo buff. With a non-null caster it records that caster
		/// on the swing execute and the slam tracker, advances the stage and returns false. With no
		/// caster it returns true. The target is added before Trigger, so
		/// primaryComboExecute.HasTarget() is already true when the stage moves on.
		/// </summary>
		private bool PrimaryComboOnDamage (int stackCount, ref int damage, LoseScreen.TextInfo methodInfo, Unit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType = DamageEffect.DamageVisualType.None) {
			if (caster != null) {
				primaryComboExecute.AddTarget(caster);
				primaryComboSkipStageOnResponse.Trigger();
				slamTargetTracker.AddTarget(caster);
				return false;
			}
			return true;
		}
	#endregion /* PROPERTIES */

	/// <summary>
	/// base.OnFirstTimeLoadForPlay runs first, then every action is assembled from components
	/// created here.
	/// </summary>
	protected override void OnFirstTimeLoadForPlay () {
		base.OnFirstTimeLoadForPlay();

		// Movement
		primaryMoveComponent = new MoveComponent(this, primaryMoveDistance / primaryMoveTime, primaryMoveTime, parryDuration, true, true, false);

		// Chooses primaryMoveComponent only if DirectPathHasNoHoles holds from the current 2D
		// position to primaryMoveDistance along actionFacing, using the collider radius. For
		// example, at (0,0) facing (1,0) it checks the path to (-1.5,0). Otherwise a zero-speed
		// move of the same duration keeps the stage timing unchanged.
		primaryConditionalMoveComp = new ConditionalComponent(this,
			primaryMoveComponent,
			new MoveComponent(this, 0, primaryMoveTime, parryDuration, true, true, false),
			( caster ) => {
				return Pathing.DirectPathHasNoHoles(
					Get2DPosition(),
					Get2DPosition() + actionFacing * primaryMoveDistance,
					GetCollisionAgent().GetColliderRadius()
				);
			}
		);

		#region Primary Attack

			// Rectangle 0.625 wide and 5 long, placed 0.5 out. It uses the full splat pool and
			// passes a final true flag.
			SearchChannelComponent primarySearchChannelComp = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplatFull", 5), new RectangularSearchArea(asparagusWidth, primaryLength), new ActionPlacement(primaryOffsetDist, primaryConditionalMoveComp), true);
			// Wraps the channel search so the Hold stage keeps the same area.
			SearchHoldComponent primarySearchHoldComp = new SearchHoldComponent(primarySearchChannelComp);

			// Executes on hold until release
			SearchExecuteComponent normalExecute = new SearchExecuteComponent(primarySearchHoldComp, null, null, 1, false, SearchExecuteComponent.Type.Fixed);

			// Executes at end of stage
			SearchExecuteComponent primaryExecute = new SearchExecuteComponent(normalExecute, new DamageEffect(new DamageEffect.Push(10), 1), null, 1, true);

			// Walk waits parryDuration and Idle waits primaryMoveTime + parryDuration, so Walk
			// covers exactly the step. Ready is triggered as the first Execute stage starts.
			AnimationTriggerComponent animTriggerComp = new AnimationTriggerComponent(this, "Walk", false, parryDuration);
			AnimationTriggerComponent animTriggerRestComp = new AnimationTriggerComponent(this, "Idle", false, primaryMoveTime + parryDuration);
			AnimationTriggerComponent animTriggerGuardComp = new AnimationTriggerComponent(this, "Ready", true);

			// Stages: cooldown 0.8, channel 0.3 with the step, hold, 0.2 of normalExecute (no
			// effect), then 0.125 of primaryExecute, which deals 1 damage with push 10.
			PrimaryAction = new Action(this, 0f,
				new ActionStage(ActionStage.Type.Cooldown, primaryCooldown),
				new ActionStage(ActionStage.Type.Channel, primaryChannelTime, primarySearchChannelComp, primaryConditionalMoveComp, animTriggerComp, animTriggerRestComp),
				new ActionStage(ActionStage.Type.Hold, 1, primarySearchHoldComp),
				new ActionStage(ActionStage.Type.Execute, primaryReadyTime, normalExecute, animTriggerGuardComp),
				new ActionStage(ActionStage.Type.Execute, primaryExecuteTime, primaryExecute, true)
			);

			// Uses a delay of 0, unlike the primary step, which waits parryDuration.
			primaryChargedMoveComponent = new MoveComponent(this, primaryChargedMoveDistance / primaryExecuteTime, primaryExecuteTime, 0, true);

			// Reuses the last two stages' components from PrimaryAction and adds the forward lunge
			// to the final stage.
			PrimaryChargedAction = new Action(this, 0f,
				new ActionStage(ActionStage.Type.Execute, primaryReadyTime, normalExecute, animTriggerGuardComp),
				new ActionStage(ActionStage.Type.Execute, primaryExecuteTime, primaryExecute, primaryChargedMoveComponent, true)
			);
		#endregion /* Primary Attack (Basic) */


		#region Primary Charged Attack (Combo)
			// Pulls each combo target toward the asparagus tip.
			ActionEffect moveTowardsActionEffect = new LerpToTransformEffect(asparagusTipTransform, 0.05f);

			// 2 damage with the Squish visual and a default push. It is applied with the lerp to
			// each target of primaryComboExecute.
			ActionEffect damageActionEffect = new DamageEffect(default(DamageEffect.Push), 2, DamageEffect.DamageVisualType.Squish, true);

			primaryComboExecute = new ExecuteOnTargetsComponent(this, moveTowardsActionEffect, damageActionEffect);
			// Shared with PrimaryComboOnDamage, which fires it.
			this.primaryComboSkipStageOnResponse = new AdvanceStageTrigger(this, true);

			// Shared by the buff delegate and comboSearchExecute.
			slamTargetTracker = new TargetTracker(true, true);

			// The buff's only hook here is OnDamageDelegate. TemporaryBuffComponent applies it
			// during the ready stage.
			DelegateBasedBuff comboBuff = new DelegateBasedBuff(1);
			comboBuff.OnDamageDelegate = this.PrimaryComboOnDamage;
			ActionComponent	comboBuffComponent = new TemporaryBuffComponent(this, comboBuff);

			// Circle of radius 2 placed at offset -2.66.
			SearchChannelComponent comboAttackSearch = new SearchChannelComponent(this, new ObjectPool<Splat>("CircularAttackSplat", 5), new CircularSearchArea(primaryComboSlamRadius), new ActionPlacement(primaryComboOffsetDist));
			
			// Executes at end of stage
			SearchExecuteComponent comboSearchExecute = new SearchExecuteComponent(comboAttackSearch, new DamageEffect(new DamageEffect.Push(10, DamageEffect.PushType.Radial), 1, DamageEffect.DamageVisualType.Knockup), slamTargetTracker, 1, true, SearchExecuteComponent.Type.Fixed);

			// Flip plays in the ready stage, FlipSkip in the swing stage and EndFlipEarly in the
			// final 0.01 stage.
			AnimationTriggerComponent primaryComboStartAnimation = new AnimationTriggerComponent(this, "Flip");
			AnimationTriggerComponent primaryComboMiddleAnimation = new AnimationTriggerComponent(this, "FlipSkip", true);
			AnimationTriggerComponent primaryComboEndAnimation = new AnimationTriggerComponent(this, "EndFlipEarly");

			// Vertical shake of -7 with a second argument of 0.
			ScreenShakeComponent primaryComboSlamShake = new ScreenShakeComponent(new Vector3(0, -7f), 0);

			// The + operator chains stages. The ActionStageNode groups the swing and slam stages
			// under a predicate that checks whether the buff caught a target. The 0.01
			// EndFlipEarly stage sits outside the node.
			PrimaryCombo = new Action(this, 0,
				new ActionStage(ActionStage.Type.Execute, primaryComboReadyTime, comboBuffComponent, primaryComboStartAnimation) +
				(new ActionStageNode(() => {
					return primaryComboExecute.HasTarget();
				}, new ActionStage(ActionStage.Type.Execute, primaryComboSwingTime, primaryComboMiddleAnimation, primaryComboExecute, comboAttackSearch)) +
				new ActionStage(ActionStage.Type.Execute, primaryComboSlamTime, comboSearchExecute, primaryComboSlamShake, true)) +
				new ActionStage(ActionStage.Type.Execute, 0.01f, primaryComboEndAnimation)
			);

		#endregion /* Primary Charged Attack (Combo) */


		#region Secondary Charged Attack (Combo)
			//Determines the animation time
			AnimationTriggerComponent secondaryComboChargeUpAnimation = new AnimationTriggerComponent(this, "ChargedChannel", true);
			// Sticks out enemies
			SearchExecuteComponent secondaryComboSearch = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(asparagusWidth, secondaryComboLength), new ActionPlacement(primaryOffsetDist), null, null, 3, true);
			// Deals damage to them
			DamageEffect missileDamageEffect = new DamageEffect(new DamageEffect.Push(10, DamageEffect.PushType.ActionFacing), 1);
			EffectBasedMissileComponent missileDamageMissileEffect = (ActionEffect[])missileDamageEffect;
			// Sends out the missile
			LaunchMissileComponent comboMissile = new LaunchMissileComponent(this, new ObjectPool<Missile>("AsparagusMissile", 5), missileDamageMissileEffect, 25, secondaryComboLength, primaryOffsetDist, effectSpawnPoint: asparagusMissileTransform);

			// First 0.25 of channel: the 8-long rectangle search and the charge-up animation. Then
			// 0.15 launches the missile at speed 25, range 8, offset 0.5, from
			// asparagusMissileTransform.
			SecondaryCombo = new Action(this, 0,
				new ActionStage(ActionStage.Type.Execute, secondaryComboChannelTime, secondaryComboSearch, secondaryComboChargeUpAnimation),
				new ActionStage(ActionStage.Type.Execute, secondaryComboAttackTime, comboMissile, true)
			);
			// Called after construction, because the missile's damage effect needs the action that
			// exists only now.
			missileDamageEffect.SetCastingAction(SecondaryCombo);

			// DAMAGE STUFF
			//Determines the animation time
			AnimationTriggerComponent secondaryAttackAnimation = new AnimationTriggerComponent(this, "Shove", true);
			// Deals damage to them
			ActionEffect secondaryAttackPushEffect = new DamageEffect(new DamageEffect.Push(14, DamageEffect.PushType.ActionFacing), 0);
			// Repositions you after the attack hits
			ActionEffect secondaryAttackRepositionEffect = new TriggerEffect(TriggerEffect.Type.Impact, new AdvanceStageTrigger(this, true));
			// Causes movement during the attack
			MoveComponent secondaryAttackMoveComponent = new MoveComponent(this, (secondaryAttackLength-0.5f) / secondaryAttackTime, secondaryAttackTime, 0, true);
			// Sticks out enemies
			SearchExecuteComponent secondaryAttackSearch = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(secondaryAttackWidth, secondaryAttackLength), new ActionPlacement(primaryOffsetDist, secondaryAttackMoveComponent, 0, true), new ActionEffect[] { secondaryAttackPushEffect, secondaryAttackRepositionEffect }, null, 1, true, SearchExecuteComponent.Type.Regular);

			// The shove moves at (3 - 0.5) / 0.1 = 25 for 0.1. Its rectangle search applies push
			// 14 with 0 damage, plus an impact TriggerEffect that advances the stage. A 5 second
			// cooldown comes first.
			SecondaryAction = new Action(this, 0,
				new ActionStage(ActionStage.Type.Cooldown, secondaryCooldown),
				new ActionStage(ActionStage.Type.Execute, secondaryAttackTime, secondaryAttackSearch, secondaryAttackMoveComponent, secondaryAttackAnimation)
			);


			// DAMAGE STUFF RADIAL

			ActionEffect radialAttackEffect = new	DamageEffect(new DamageEffect.Push(13, DamageEffect.PushType.Radial), 1);
			// Sticks out enemies
			SearchChannelComponent radialAttackSearch = new	SearchChannelComponent(this, new ObjectPool<Splat>("RadialAttackSplat180", 5), new SectorSearchArea(primaryLength+0.5f, Mathf.PI), new ActionPlacement(primaryOffsetDist), true);
			// Applies push 13 (radial) and 1 damage to whatever radialAttackSearch finds. The
			// search is a half circle (Mathf.PI) of radius 5.5.
			SearchExecuteComponent radialAttackSearchExecute = new SearchExecuteComponent(radialAttackSearch, radialAttackEffect, null, 1, true);
			// Determines the animation time
			AnimationTriggerComponent secondaryChargedAnimation = new AnimationTriggerComponent(this, "Sweep", true);

			// A 0.25 ready stage with the Sweep animation, then 0.25 executing the sweep.
			SecondaryChargedCombo = new Action(this, -60,
				new ActionStage(ActionStage.Type.Execute, secondaryChargedReadyTime, radialAttackSearch, secondaryChargedAnimation),
				new ActionStage(ActionStage.Type.Execute, secondaryChargedAttackTime, radialAttackSearchExecute, true)
			);
			// These flags make the combo actions available to the unit.
			useSecondaryCombo = true;
			usePrimaryCombo = true;
			useSecondaryChargedCombo = true;
		#endregion /* Secondary Charged Attack (Combo) */
	}

	/// <summary>
	/// Every duration is divided by ActionHaste, so ActionHaste 2 halves them: ReadySpeed becomes
	/// 0.2 / 2 = 0.1. ChannelSpeed subtracts parryDuration to match the Walk trigger, which waits
	/// that long.
	/// </summary>
	protected override void SetAnimationTimes () {
		animations.SetAnimationTime("GuardSpeed", parryDuration / ActionHaste);
		animations.SetAnimationTime("ChannelSpeed", (primaryChannelTime - parryDuration) / ActionHaste);
		animations.SetAnimationTime("ReadySpeed", primaryReadyTime / ActionHaste);
		animations.SetAnimationTime("AttackSpeed", primaryExecuteTime / ActionHaste);
		animations.SetAnimationTime("ShoveSpeed", secondaryAttackTime / ActionHaste);
		animations.SetAnimationTime("SweepReadySpeed", secondaryChargedReadyTime / ActionHaste);
		animations.SetAnimationTime("SweepSpeed", secondaryChargedAttackTime / ActionHaste);
		animations.SetAnimationTime("ChargedChannelSpeed", secondaryComboChannelTime / ActionHaste);
		animations.SetAnimationTime("ChargedAttackSpeed", secondaryComboAttackTime / ActionHaste);
		animations.SetAnimationTime("StartFlipSpeed", primaryComboReadyTime / ActionHaste);
		animations.SetAnimationTime("FlipSpeed", primaryComboSwingTime / ActionHaste);
		animations.SetAnimationTime("FlipDownSpeed", primaryComboSlamTime / ActionHaste);
	}

	/// <summary>
	/// Gives the unit the enum of AI names that PeachAI defines.
	/// </summary>
	void Start () {
		AINamesType = typeof(PeachAI.Type);
	}

	/// <summary>
	/// The built AI becomes defaultInput.
	/// </summary>
	protected override void CreateAI () {
		defaultInput = PeachAI.CreateAI(this, AIType);
	}

	/// <summary>
	/// Each listed action returns offset plus length plus any move still to come.
	/// SecondaryChargedCombo gives 0.5 + 5 + 0.5 = 6, the sector radius 5.5 plus its 0.5 offset.
	/// Any other action returns 10000.
	/// </summary>
	public override float DangerRange () {
		if (CurrentAction == PrimaryAction) {
			return GetPrimaryMoveRange() + primaryOffsetDist + primaryLength;
		} else if (CurrentAction == PrimaryChargedAction) {
			return primaryChargedMoveComponent.GetRemainingMove() + primaryOffsetDist + primaryLength;
		} else if (CurrentAction == SecondaryCombo) {
			return AIPrimaryChargedRange;
		} else if (CurrentAction == SecondaryChargedCombo) {
			return primaryOffsetDist + primaryLength + 0.5f;
		}
		return 10000; // Unlisted action
	}

	/// <summary>
	/// Returns 0 when the hole check fell back to the zero-speed move, so DangerRange stops
	/// counting a step that will not happen.
	/// </summary>
	private float GetPrimaryMoveRange () {
		if (primaryConditionalMoveComp.GetActiveComponent() == primaryMoveComponent) {
			return primaryMoveComponent.GetRemainingMove();
		}

		return 0;
	}
}
