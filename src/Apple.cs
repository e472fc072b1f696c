/*
 * Builds the Apple unit's actions in OnFirstTimeLoadForPlay. Each one is a list of timed stages
 * made from move, search, effect and animation components. The primary is a channel that either
 * lunges forward or steps back, followed by a sector strike. The primary combo is a short
 * rectangular slam with a downward screen shake. The charged primary is a wider sector knockup
 * with a dash, and the secondary is an invulnerable roll. The secondary combo is a stab that
 * magnetises, pushes, pulls back and stuns. The charged secondary combo is a wide push.
 * SetAnimationTimes reuses the same durations scaled by ActionHaste, and DangerRange reads the
 * stored move components to estimate reach during the current action.
 */
using UnityEngine;

public class Apple : ActionUnit
{
    /// <summary>
    /// The forward and back moves are kept as fields because GetPrimaryMoveRange compares them with
    /// the move the conditional component reports as active.
    /// </summary>
    private MoveComponent primaryForwardMoveComponent;
    private MoveComponent primaryBackMoveComponent;
    private ConditionalComponent primaryMoveComponent;
    /// <summary>
    /// Kept as fields, unlike most components here, so DangerRange can read their remaining move
    /// while their actions run.
    /// </summary>
    private MoveComponent secondaryMoveComponent;

    private MoveComponent primaryChargedMoveComponent;
    private MoveComponent secondaryComboMoveComponent;

    public static float primaryChannelTime = 0.3f;
    private static float primaryOffsetDist = 0.25f;
    private static float primaryTravelTime = 0.0665f;
    private static float primaryTravelSpeed = 25;
    private static float primaryReadyTime = 0.25f;
    private static float primaryAttackTime = 0.2f;
    /// <summary>
    /// Derived as 0.0665 s × 25 = 1.6625 units, the full distance of the forward lunge.
    /// </summary>
    public static float primaryTravelDistance = primaryTravelTime * primaryTravelSpeed;

    public static float primaryComboAttackTime = 0.15f;
    private static float primaryComboFinishTime = 0.15f;

    private static float primaryChargedReadyTime = 0.3f;
    private static float primaryChargedAttackTime = 0.15f;
    private static float primaryChargedTravelSpeed = 25;
    private static float primaryChargedTravelTime = 0.2f;

    private static int attackDamage = 1;
    private static float attackPush = 15;
    private float attackRadius = 3;
    private float chargedAttackRadius = 4;
    /// <summary>
    /// Sector widths are kept in degrees and converted to radians when the search areas are built:
    /// 136° ≈ 2.37 rad and 158.5° ≈ 2.77 rad.
    /// </summary>
    private float degs = 136;
    private float chargedDegs = 158.5f;

    public static float secondaryTravelDistance = 5f;
    public static float secondaryMoveTime = 0.2f;

    private static float secondaryComboOffsetDist = 0.66f;
    private static float secondaryComboExecuteSubTime = 0.125f;
    private static float secondaryComboWaitTime = 0.33f;
    private static float secondaryComboLength = 3;
    private static float secondaryComboTravelSpeed = 35;
    private static float secondaryComboTravelTime = 0.0875f;

    private static float secondaryChargedComboTime = 0.5f;


    protected override void OnFirstTimeLoadForPlay()
    {
	base.OnFirstTimeLoadForPlay();

	primaryForwardMoveComponent = new MoveComponent(
	    this,
	    primaryTravelSpeed,
	    primaryTravelTime,
	    parryDuration,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);
	
	// Same duration as the forward move, but a third of the speed and in reverse, so the back step
	// covers about 1.6625 / 3 ≈ 0.55 units.
	primaryBackMoveComponent = new MoveComponent(
	    this,
	    -primaryTravelSpeed / 3f,
	    primaryTravelTime,
	    parryDuration,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);

	// Picks between the back step and the forward lunge by testing for an enemy within 1.75 units
	// inside a π/3 (60°) cone in front of the caster.
	primaryMoveComponent = new ConditionalComponent(this, primaryBackMoveComponent, primaryForwardMoveComponent, caster => Main.instance.UnitHasEnemyInFront(caster, 1.75f, Mathf.PI / 3f));

	AnimationTriggerComponent primaryWalkAnimation = new AnimationTriggerComponent(this, "Walk", false);
	// The extra argument equals the move's 0.0665 s duration, which matches the idle trigger to
	// the end of the travel.
	AnimationTriggerComponent primaryIdleAnimation = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);
	
	ObjectPool<Splat> primarySplatPool = new ObjectPool<Splat>("AppleAttackSplat", 5);
	ISearchArea primarySector = new SectorSearchArea(attackRadius, degs * (Mathf.PI / 180));
	// The placement is given primaryMoveComponent, so the sector's position depends on whichever
	// move is active, 0.25 units ahead.
	ActionPlacement primaryPlacement = new ActionPlacement(primaryOffsetDist, primaryMoveComponent);
	SearchChannelComponent primaryAttackCollider = new SearchChannelComponent(this, primarySplatPool, primarySector, primaryPlacement, showAttackIndicator: true);

	// The hold, ready and attack components each wrap the one before, starting from the channel
	// search.
	SearchHoldComponent primaryHold = new SearchHoldComponent(primaryAttackCollider);

	// The ready step carries no effects. Only the attack step below applies damage 1 with push 15.
	SearchExecuteComponent primaryReadyCollider = new SearchExecuteComponent(primaryHold, null, null, 1, false, SearchExecuteComponent.Type.Fixed);
	AnimationTriggerComponent primaryReadyAnimation = new AnimationTriggerComponent(this, "Ready", true);

	SearchExecuteComponent primaryExecuteCollider = new SearchExecuteComponent(primaryReadyCollider, new ActionEffect[]{new DamageEffect((DamageEffect.Push)attackPush, attackDamage)});
	AnimationTriggerComponent primaryAttackAnimation = new AnimationTriggerComponent(this, "Attack", true);

	// Stages are listed as a 0.75 s cooldown, a 0.3 s channel while moving, a hold stage, a 0.25 s
	// ready and a 0.2 s attack.
	PrimaryAction = new Action(this, 0, 
	    new ActionStage(ActionStage.Type.Cooldown, 0.75f),
	    new ActionStage(ActionStage.Type.Channel, primaryChannelTime, primaryMoveComponent, primaryAttackCollider, primaryWalkAnimation, primaryIdleAnimation),
	    new ActionStage(ActionStage.Type.Hold, 1, primaryHold),
	    new ActionStage(ActionStage.Type.Execute, primaryReadyTime, primaryReadyCollider, primaryReadyAnimation),
	    new ActionStage(ActionStage.Type.Execute, primaryAttackTime, true, primaryExecuteCollider, primaryAttackAnimation));
	
	ObjectPool<Splat> primaryComboSplatPool = new ObjectPool<Splat>("RectangularAttackSplat", 5);
	// A rectangle 0.75 wide and 3 long. Its placement has no move attached, so it sits 0.25 units
	// ahead.
	ISearchArea primaryCombo = new RectangularSearchArea(0.75f, 3);
	ActionPlacement primaryComboPlacement = new ActionPlacement(primaryOffsetDist);
	// Zero push and no splats; the hit uses the squish visual instead.
	ActionEffect primaryComboHitEffect = new DamageEffect((DamageEffect.Push)0f, 1, DamageEffect.DamageVisualType.Squish, showSplats: false);

	SearchExecuteComponent primaryComboCollider = new SearchExecuteComponent(
	    this,
	    primaryComboSplatPool,
	    primaryCombo,
	    primaryComboPlacement,
	    new ActionEffect[]{ primaryComboHitEffect },
	    null,
	    1);

	AnimationTriggerComponent primaryComboAnimation = new AnimationTriggerComponent(this, "Slam", true);
	AnimationTriggerComponent primaryComboFinishAnimation = new AnimationTriggerComponent(this, "FinishSlam", true, primaryComboFinishTime);

	ScreenShakeComponent primaryComboFinishShake = new ScreenShakeComponent(new Vector3(0, -3, 0));

	// The 0.15 s slam deals the damage. The 0.15 s finish only animates and shakes the screen
	// downward.
	PrimaryCombo = new Action(this, 0,
	    new ActionStage(ActionStage.Type.Execute, primaryComboAttackTime, true, primaryComboCollider, primaryComboAnimation),
	    new ActionStage(ActionStage.Type.Execute, primaryComboFinishTime, primaryComboFinishAnimation, primaryComboFinishShake));

	// Unlike the primary moves, this one gets no parryDuration argument. It lunges 25 × 0.2 = 5
	// units.
	primaryChargedMoveComponent = new MoveComponent(
	    this,
	    primaryChargedTravelSpeed,
	    primaryChargedTravelTime,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);

	AnimationTriggerComponent primaryChargedChannelAnimation = new AnimationTriggerComponent(this, "ChargedReady", true);
	ObjectPool<Splat> primaryChargedSplatPool = new ObjectPool<Splat>("AppleKnockupSplat", 5);
	ISearchArea primaryChargedSector = new SectorSearchArea(chargedAttackRadius, chargedDegs * (Mathf.PI / 180));
	ActionPlacement primaryChargedPlacement = new ActionPlacement(primaryOffsetDist, new IDecayToMoveComp[0], moveCalc: 10.75f);
	AttackComponent primaryChargedAttackCollider = new SearchChannelComponent(this, primaryChargedSplatPool, primaryChargedSector, primaryChargedPlacement, false);
	// Wraps the charged channel search and applies damage 1 with a knockup visual and no push.
	ActionComponent primaryChargedReadyCollider = new SearchExecuteComponent(
	    primaryChargedAttackCollider,
	    new ActionEffect[]{new DamageEffect((DamageEffect.Push)0f, 1, DamageEffect.DamageVisualType.Knockup)},
	    null,
	    5);

	// The first 0.3 s stage shows the wider sector. The second stage hits and lunges together,
	// reusing the primary's walk and idle triggers.
	PrimaryChargedAction = new Action(this, 0f,
	    new ActionStage(ActionStage.Type.Execute, primaryChargedReadyTime, primaryChargedAttackCollider, primaryChargedChannelAnimation),
	    new ActionStage(ActionStage.Type.Execute, primaryChargedAttackTime, true, primaryChargedReadyCollider, primaryChargedMoveComponent, primaryWalkAnimation, primaryIdleAnimation));
	
	// Speed is distance over time, 5 / 0.2 = 25 units per second, so the roll covers exactly
	// secondaryTravelDistance.
	secondaryMoveComponent = new MoveComponent(
	    this,
	    secondaryTravelDistance / secondaryMoveTime,
	    secondaryMoveTime,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);
	
	// Invulnerability lasts exactly as long as the roll's 0.2 s move.
	ActionComponent rollInvuln = new AddInvulnerabilityComponent(this, secondaryMoveTime);
	ActionComponent rollPivotsOff = new DisablePivotsComponent(this, 1000);
	AnimationTriggerComponent rollStart = new AnimationTriggerComponent(this, "Roll", true, -1);
	AnimationTriggerComponent rollStop = new AnimationTriggerComponent(this, "Roll", false, -1);

	// A 5.5 s cooldown, then a single 0.2 s stage carrying the roll move, invulnerability, pivot
	// disabling and both Roll triggers.
	SecondaryAction = new Action(this, 0,
	    new ActionStage(ActionStage.Type.Cooldown, 5.5f),
	    new ActionStage(ActionStage.Type.Execute, secondaryMoveTime, secondaryMoveComponent, rollInvuln, rollStart, rollStop, rollPivotsOff));

	// Moves 35 × 0.0875 ≈ 3.06 units, close to the 3-unit secondaryComboLength.
	secondaryComboMoveComponent = new MoveComponent(
	    this,
	    secondaryComboTravelSpeed,
	    secondaryComboTravelTime,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);

	ObjectPool<Splat> secondaryComboSplatPool = new ObjectPool<Splat>("RectangularAttackSplat", 5);
	ISearchArea secondaryComboArea = new RectangularSearchArea(0.9f, secondaryComboLength);
	ActionPlacement secondaryComboPlacement = new ActionPlacement(secondaryComboOffsetDist);

	// Base of the chain below: the first hit, the magnet hold and the second hit each wrap the
	// component before them.
	SearchChannelComponent secondaryComboMagnetSearch = new SearchChannelComponent(
	    this,
	    secondaryComboSplatPool,
	    secondaryComboArea,
	    secondaryComboPlacement,
	    false);

	ActionEffect secondaryComboMagnetEffect = new PersistentMagnetEffect(1f, transform, transform, new Vector3(1f, 0f, 0f));
	ActionEffect secondaryComboHitEffect = new DamageEffect((DamageEffect.Push)0f, 1, showSplats: false);
	// Push speed is half the combo length over the sub-stage time: 3 / 0.125 × 0.5 = 12 along (0,
	// 0, 1) relative to the caster's transform. The second push is the same value reversed.
	ActionEffect secondaryComboFirstPushEffect = new PersistentPushEffect(
	    secondaryComboLength / secondaryComboExecuteSubTime * 0.5f,
	    new Vector3(0, 0, 1),
	    transform);

	ActionEffect secondaryComboSecondPushEffect = new PersistentPushEffect(
	    -secondaryComboLength / secondaryComboExecuteSubTime * 0.5f,
	    new Vector3(0, 0, 1),
	    transform);

	ActionEffect secondaryComboStunEffect = new StunOnFinish(0.75f);

	SearchExecuteComponent secondaryComboFirstHitDetection = new SearchExecuteComponent(
	    secondaryComboMagnetSearch,
	    new ActionEffect[]{ secondaryComboMagnetEffect, secondaryComboFirstPushEffect, secondaryComboHitEffect },
	    null,
	    1,
	    false);

	// Applies only the magnet between the two hits, with no damage, using the Fixed search type
	// like the primary's ready step.
	SearchExecuteComponent secondaryComboFirstMagnetCollider = new SearchExecuteComponent(
	    secondaryComboFirstHitDetection,
	    new ActionEffect[]{ secondaryComboMagnetEffect },
	    null,
	    0,
	    false,
	    SearchExecuteComponent.Type.Fixed);

	// The last hit reapplies the magnet, pushes back at 12, deals damage and adds a 0.75 stun on
	// finish, using the Reverse search type.
	SearchExecuteComponent secondaryComboSecondHitDetection = new SearchExecuteComponent(
	    secondaryComboFirstMagnetCollider,
	    new ActionEffect[]{ secondaryComboMagnetEffect, secondaryComboSecondPushEffect, secondaryComboStunEffect, secondaryComboHitEffect },
	    null, 0, 
	    searchType: SearchExecuteComponent.Type.Reverse);

	AnimationTriggerComponent secondaryComboStart = new AnimationTriggerComponent(this, "Stab", true, -1);

	// Stages follow the wrapping order of the components: 0.33 s wait, 0.125 s stab with the
	// 3.06-unit move, 0.33 s magnet hold, then 0.125 s second hit.
	SecondaryCombo = new Action(this, 0,
	    new ActionStage(ActionStage.Type.Execute, secondaryComboWaitTime, secondaryComboMagnetSearch, secondaryComboStart),
	    new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteSubTime, true, secondaryComboFirstHitDetection, secondaryComboMoveComponent, primaryWalkAnimation, primaryIdleAnimation),
	    new ActionStage(ActionStage.Type.Execute, secondaryComboWaitTime, true, secondaryComboFirstMagnetCollider),
	    new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteSubTime, true, secondaryComboSecondHitDetection));


	ObjectPool<Splat> secondaryChargedComboSplatPool = new ObjectPool<Splat>("RectangularAttackSplat", 5);

	// A rectangle 2.5 wide and 6 long. Its placement offset is −0.5, negative where every other
	// placement here is positive.
	ISearchArea secondaryChargedComboArea = new RectangularSearchArea(2.5f, 6);

	ActionPlacement secondaryChargedComboPlacement = new ActionPlacement(-0.5f);
	// Pure push: 26 along the action's facing, with 0 damage and no splats.
	ActionEffect secondaryChargedComboPushEffect = new DamageEffect(new DamageEffect.Push(26, DamageEffect.PushType.ActionFacing), 0, showSplats: false);

	SearchExecuteComponent secondaryChargedComboCollider = new SearchExecuteComponent(
	    this,
	    secondaryChargedComboSplatPool,
	    secondaryChargedComboArea,
	    secondaryChargedComboPlacement,
	    secondaryChargedComboPushEffect);

	ActionComponent secondaryChargedComboAnimation = new AnimationTriggerComponent(this, "Windmill", true);

	SecondaryChargedCombo = new Action(this, 0,
	    new ActionStage(ActionStage.Type.Execute, secondaryChargedComboTime, secondaryChargedComboCollider, secondaryChargedComboAnimation));

	// Set to true only after every combo Action above has been assigned.
	usePrimaryCombo = true;
	useSecondaryCombo = true;
	useSecondaryChargedCombo = true;
    }


    private void Start()
    {
	// Registers AppleAI.Type as the enum type that names this unit's AI variants.
	AINamesType = typeof(AppleAI.Type);
    }


    protected override void SetAnimationTimes()
    {
	// Each speed is a stage duration divided by ActionHaste, so haste 2 halves it; for example,
	// the 0.2 s attack becomes 0.1 s.
	animations.SetAnimationTime("GuardSpeed", parryDuration / ActionHaste);
	// Guard covers parryDuration and Channel covers the rest, so together they span the 0.3 s
	// primaryChannelTime.
	animations.SetAnimationTime("ChannelSpeed", (primaryChannelTime - parryDuration) / ActionHaste);
	animations.SetAnimationTime("ReadySpeed", primaryReadyTime / ActionHaste);
	animations.SetAnimationTime("AttackSpeed", primaryAttackTime / ActionHaste);

	animations.SetAnimationTime("RollSpeed", secondaryMoveTime / ActionHaste);
	animations.SetAnimationTime("RollSpeed", secondaryMoveTime / ActionHaste, false);

	// StabChannel and StabStay use the 0.33 s wait, and StabOut and StabIn use the 0.125 s
	// sub-stage, matching the four combo stages.
	animations.SetAnimationTime("StabChannelSpeed", secondaryComboWaitTime / ActionHaste);
	animations.SetAnimationTime("StabOutSpeed", secondaryComboExecuteSubTime / ActionHaste);

	animations.SetAnimationTime("StabStaySpeed", secondaryComboWaitTime / ActionHaste);
	animations.SetAnimationTime("StabInSpeed", secondaryComboExecuteSubTime / ActionHaste);

	animations.SetAnimationTime("SlamSpeed", primaryComboAttackTime / ActionHaste);

	animations.SetAnimationTime("ChargedReadySpeed", primaryChargedReadyTime / ActionHaste);
	animations.SetAnimationTime("ChargedAttackSpeed", primaryChargedAttackTime / ActionHaste);
	animations.SetAnimationTime("WindmillSpeed", secondaryChargedComboTime / ActionHaste);
    }


    protected override void CreateAI()
    {
	// Builds the AI from AIType and stores it as defaultInput.
	defaultInput = AppleAI.CreateAI(this, AIType);
    }


    /// <summary>
    /// Estimates the current action's reach as remaining move plus placement offset plus the area's
    /// radius or length. It returns 10000 when none of the listed actions is running.
    /// </summary>
    public override float DangerRange()
    {
	if (CurrentAction == PrimaryAction)
	{
	    // At the start of a full forward lunge this gives 1.6625 + 0.25 + 3 = 4.9125.
	    return GetPrimaryMoveRange() + primaryOffsetDist + attackRadius;
	}
	if (CurrentAction == PrimaryCombo || primaryCombo)
	{
	    return secondaryMoveComponent.GetRemainingMove() + primaryOffsetDist + attackRadius;
	}
	if (CurrentAction == PrimaryChargedAction)
	{
	    return primaryChargedMoveComponent.GetRemainingMove() + primaryOffsetDist + chargedAttackRadius;
	}
	if (CurrentAction == SecondaryCombo)
	{
	    // Before the stab move starts this gives 3.0625 + 0.66 + 3 ≈ 6.72.
	    return secondaryComboMoveComponent.GetRemainingMove() + secondaryComboOffsetDist + secondaryComboLength;
	}
	return 10000f;
    }


    /// <summary>
    /// Asks the conditional which move it selected. For the back step, the back component's
    /// remaining move is returned negated.
    /// </summary>
    private float GetPrimaryMoveRange()
    {
	if (primaryMoveComponent.GetActiveComponent() == primaryForwardMoveComponent)
	{
	    return primaryForwardMoveComponent.GetRemainingMove();
	}
	else
	    return -primaryBackMoveComponent.GetRemainingMove();
    }
}
