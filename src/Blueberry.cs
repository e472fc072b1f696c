/*
 * Builds the Blueberry unit's actions from move, search, trigger and animation components. The
 * secondary takes a BuffPotato from a pool, adds it to the public potatoes list and binds it to
 * this unit with a PotatoBuff. The primary combo teleports, strikes, then recycles that same
 * potato, which it reaches through a captured local shared by both closures. The secondary combo
 * spawns a Potato unit, adds it to a target tracker and runs a radial knockup search at the same
 * 1.5-unit offset. The charged primary dashes, and its flip stage is conditioned on the dash's hit
 * results. The public AI range values and AIRangedPotatoMoveDist give the AI reach figures.
 */
using System.Collections.Generic;
using UnityEngine;

public class Blueberry : ActionUnit
{
    private ConditionalComponent primaryMoveComponent;
    private MoveComponent primaryForwardMoveComponent;
    private MoveComponent primaryBackMoveComponent;

    private static float primaryOffsetDist = 0.25f;
    private static float primaryTravelTime = 0.05f;
    public static float primaryTravelDistance = 1.25f;
    private static float primaryChannelTime = 0.25f;
    private static float primaryAttackTime = 0.125f;
    private static float primaryLength = 1.25f;
    private static float primaryWidth = 1.25f;
    private static float primaryCooldown = 1.0f;

    private static float secondaryExecuteTime = 0.5f;
    private static float secondaryCooldown = 5f;

    private static float secondaryComboRadius = 2;
    public static float secondaryComboOffsetDist = 1.5f;
    public static float secondaryComboTime = 0.15f;

    /// <summary>
    /// Reach of the primary for the AI: 0.25 + 0.25 + 1.25 + 1.25 = 3.0 units.
    /// </summary>
    public static float AIPrimaryRange = 0.25f + primaryOffsetDist + primaryTravelDistance + primaryLength;
    /// <summary>
    /// 0.25 + 1.5 + 2 = 3.75, the far edge of the circle placed at the potato's spawn offset.
    /// </summary>
    public static float AISecondaryComboRange = 0.25f + secondaryComboOffsetDist + secondaryComboRadius;

    private static float primaryChargedAttackLength = 4;
    private static float primaryChargedChannelTime = 0.1f;
    private static float primaryChargedAttackTime = 0.1f;
    private static float primaryChargedFlipLength = 3f;
    private static float primaryChargedJumpTime = 0.25f;

    private static float primaryComboTeleportDistance = 4;
    private static float primaryComboTeleportTime = 0.5f;
    /// <summary>
    /// Swaps the primary's lunge for the teleport: 3.0 + 4 − 1.25 = 5.75.
    /// </summary>
    public static float AIPrimaryComboRange = AIPrimaryRange + primaryComboTeleportDistance - primaryTravelDistance;

    private static float secondaryChargedComboTime = 0.25f;
    private static float secondaryChargedComboRadius = 2.5f;


    /// <summary>
    /// Created in OnFirstTimeLoadForPlay with sizes 5 for BuffPotato and 1 for Potato.
    /// </summary>
    private ObjectPool<BuffPotato> buffPotatoPool;
    private ObjectPool<Unit> potatoPool;


    /// <summary>
    /// Public; the secondary combo's trigger reads the unit it last spawned.
    /// </summary>
    public SpawnUnitComponent potatoSpawnComponent;

    protected override void OnFirstTimeLoadForPlay()
    {
	base.OnFirstTimeLoadForPlay();

	potatoPool = new ObjectPool<Unit>("Potato", 1);
	buffPotatoPool = new ObjectPool<BuffPotato>("BuffPotato", 5);

	// Speed is 1.25 / 0.05 = 25 units per second, so the move covers exactly
	// primaryTravelDistance.
	primaryForwardMoveComponent = new MoveComponent(
	    this,
	    primaryTravelDistance / primaryTravelTime,
	    primaryTravelTime,
	    parryDuration,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);
	
	// A third of the forward speed in reverse, about 8.33 units per second, for the same 0.05 s.
	primaryBackMoveComponent = new MoveComponent(
	    this,
	    -primaryTravelDistance / primaryTravelTime / 3,
	    primaryTravelTime,
	    parryDuration,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);
	
	// Chooses between the back and forward moves by testing for an enemy within 0.25 units in a
	// π/3 cone.
	primaryMoveComponent = new ConditionalComponent(
	    this,
	    primaryBackMoveComponent,
	    primaryForwardMoveComponent,
	    caster => Main.instance.UnitHasEnemyInFront(caster, 0.25f, Mathf.PI / 3f));
	
	AnimationTriggerComponent primaryAnimation = new AnimationTriggerComponent(this, "Primary", true);
	AnimationTriggerComponent primaryWalkAnimation = new AnimationTriggerComponent(this, "Walk", false);
	AnimationTriggerComponent primaryIdleAnimation = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);

	ObjectPool<Splat> primarySplatPool = new ObjectPool<Splat>("RectangularAttackSplat", 5);
	ISearchArea primaryChannelSearchArea = new RectangularSearchArea(primaryWidth, primaryLength);
	// Placed by the forward move directly rather than the conditional one, which matches
	// PrimaryAction using the forward move.
	ActionPlacement primaryChannelPlacement = new ActionPlacement(primaryOffsetDist, primaryForwardMoveComponent);
	SearchChannelComponent primaryChannelSearch = new SearchChannelComponent(this, primarySplatPool, primaryChannelSearchArea, primaryChannelPlacement, true);

	SearchHoldComponent primarySearchHold = new SearchHoldComponent(primaryChannelSearch);

	AnimationTriggerComponent primaryReadyAnimation = new AnimationTriggerComponent(this, "Ready", true);

	// At stage start, toggles the PrimaryToggle animator bool.
	TriggerComponent primaryToggleTrigger = new TriggerComponent(TriggerComponent.Type.Start,
	    new DelegateTrigger(() => {
		animations.ToggleBool("PrimaryToggle", true);
	    }));
	
	SearchExecuteComponent primaryExecuteSearch = new SearchExecuteComponent(primarySearchHold, new ActionEffect[]{ new DamageEffect(new DamageEffect.Push(10, DamageEffect.PushType.ActionFacing)) });

	// A 1 s cooldown, a 0.25 s channel that lunges and shows the search, a hold stage, then a
	// 0.125 s strike pushing 10 along the action's facing.
	PrimaryAction = new Action(this, 0,
	    new ActionStage(ActionStage.Type.Cooldown, primaryCooldown),
	    new ActionStage(ActionStage.Type.Channel, primaryChannelTime, primaryAnimation, primaryForwardMoveComponent, primaryWalkAnimation, primaryIdleAnimation, primaryChannelSearch),
	    new ActionStage(ActionStage.Type.Hold, 1, primarySearchHold),
	    new ActionStage(ActionStage.Type.Execute, primaryAttackTime, true, primaryExecuteSearch, primaryReadyAnimation, primaryToggleTrigger));

	// Dashes 4 / 0.1 = 40 units per second, covering the full 4-unit length of the charged search.
	MoveComponent primaryChargedMoveComponent = new MoveComponent(
	    this,
	    primaryChargedAttackLength / primaryChargedAttackTime,
	    primaryChargedAttackTime,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);

	// The flip jump moves at 3 / 0.25 = 12 units per second.
	MoveComponent primaryChargedJumpComponent = new MoveComponent(
	    this,
	    primaryChargedFlipLength / primaryChargedJumpTime,
	    primaryChargedJumpTime,
	    stunnableInterruptable: true,
	    damagableInterruptable: true,
	    canBeDisabled: false);

	AnimationTriggerComponent primaryChargedChannelAnimation = new AnimationTriggerComponent(this, "FlipChannel", true);
	AnimationTriggerComponent primaryChargedFlipAnimation = new AnimationTriggerComponent(this, "Flip", true);
	
	ObjectPool<Splat> primaryChargedSplatPool = new ObjectPool<Splat>("RectangularAttackSplat", 5);
	ISearchArea primaryChargedSearchArea = new RectangularSearchArea(primaryWidth, primaryChargedAttackLength);
	ActionPlacement primaryChargedChannelPlacement = new ActionPlacement(primaryOffsetDist, new IDecayToMoveComp[]{ primaryChargedMoveComponent, primaryChargedJumpComponent }, 0f, true);
	SearchChannelComponent primaryChargedChannelSearch = new SearchChannelComponent(this, primaryChargedSplatPool, primaryChargedSearchArea, primaryChargedChannelPlacement, false);

	// On impact, fires an AdvanceStageTrigger on this unit.
	ActionEffect primaryChargedEffect = new TriggerEffect(TriggerEffect.Type.Impact, new AdvanceStageTrigger(this, true));
	SearchExecuteComponent primaryChargedExecuteComponent = new SearchExecuteComponent(primaryChargedChannelSearch, new ActionEffect[]{ primaryChargedEffect });

	JumpComponent primaryChargedJumpVFXComponent = new JumpComponent(this, 2);
	ActionComponent primaryChargedInvuln = new AddInvulnerabilityComponent(this, primaryChargedJumpTime);

	AnimationTriggerComponent primaryChargedWalkAnimation = new AnimationTriggerComponent(this, "Walk", false);
	AnimationTriggerComponent primaryChargedIdleAnimation = new AnimationTriggerComponent(this, "Idle", false, primaryChargedAttackTime);
	AnimationTriggerComponent primaryChargedJumpAnimation = new AnimationTriggerComponent(this, "Flip", false);

	DisablePivotsComponent primaryChargedPivotsOff = new DisablePivotsComponent(this, primaryChargedJumpTime);

	// The + operator chains the stages. The flip stage is wrapped in a node whose condition calls
	// HitTargets() on the dash's execute component, so the flip depends on the dash having hit.
	PrimaryChargedAction = new Action(this, 0f,
	    new ActionStage(ActionStage.Type.Execute, primaryChargedChannelTime, primaryChargedChannelSearch, primaryChargedChannelAnimation) +
	    (
	     	new ActionStage(ActionStage.Type.Execute, primaryChargedAttackTime, true, primaryChargedExecuteComponent, primaryChargedMoveComponent, primaryChargedWalkAnimation, primaryChargedIdleAnimation) +
		new ActionStageNode(
		    ()=>primaryChargedExecuteComponent.HitTargets(),
		    new ActionStage(ActionStage.Type.Execute, primaryChargedJumpTime, primaryChargedInvuln, primaryChargedJumpComponent, primaryChargedJumpVFXComponent, primaryChargedFlipAnimation, primaryChargedJumpAnimation, primaryChargedPivotsOff)
		    )));

	// Set by the secondary's start trigger and read by the primary combo's trigger, so the combo
	// recycles the most recently spawned potato.
	BuffPotato newPotato = null;

	TriggerComponent machineStartTrigger = new TriggerComponent(TriggerComponent.Type.Start,
	    new DelegateTrigger(() => {
		// Takes a potato from the pool, records it in potatoes, then binds it; binding also sets
		// previewPotato.
		newPotato = buffPotatoPool.Give();
		potatoes.Add(newPotato);
		newPotato.BindToUnit(this, new PotatoBuff());
	    }));


	AnimationTriggerComponent machineStart = new AnimationTriggerComponent(this, "Meditate", true);
	AnimationTriggerComponent machineStop = new AnimationTriggerComponent(this, "Meditate", false);

	// A 5 s cooldown, then a 0.5 s meditate stage that launches the potato at its start.
	SecondaryAction = new Action(this, 0,
	    new ActionStage(ActionStage.Type.Cooldown, secondaryCooldown),
	    new ActionStage(ActionStage.Type.Execute, secondaryExecuteTime, machineStartTrigger, machineStart, machineStop));


	// Teleports 4 units over half of the 0.5 s stage, i.e. 0.25 s.
	TeleportComponent primaryComboTeleport = new TeleportComponent(this, primaryComboTeleportDistance, primaryComboTeleportTime / 2f);

	ObjectPool<Splat> primaryComboSplatPool = new ObjectPool<Splat>("RectangularAttackSplat", 5);
	ISearchArea primaryComboSearchArea = new RectangularSearchArea(primaryWidth, primaryLength);
	ActionPlacement primaryComboPlacement = new ActionPlacement(primaryOffsetDist);
	
	SearchExecuteComponent primaryComboSearch = new SearchExecuteComponent(
	    this, 
	    primaryComboSplatPool, 
	    primaryComboSearchArea, 
	    primaryComboPlacement, 
	    new DamageEffect(new DamageEffect.Push(17, DamageEffect.PushType.ActionFacing), showSplats: false));

	AnimationTriggerComponent primaryComboTeleportStart = new AnimationTriggerComponent(this, "Teleport", false);
	AnimationTriggerComponent primaryComboTeleportEnd = new AnimationTriggerComponent(this, "Teleport", true);

	ActionComponent primaryComboPivotsOff = new DisablePivotsComponent(this, 10000);

	// At the start of the strike stage, the bound potato is recycled and removed from the list.
	TriggerComponent primaryComboAfterAttackTrigger = new TriggerComponent(TriggerComponent.Type.Start,
	    new DelegateTrigger(() => {
		newPotato.Recycle();
		potatoes.Remove(newPotato);
	    }));

	PrimaryCombo = new Action(this, 0,
	    new ActionStage(ActionStage.Type.Execute, primaryComboTeleportTime, primaryComboTeleport, primaryComboTeleportStart, primaryComboPivotsOff),
	    new ActionStage(ActionStage.Type.Execute, primaryAttackTime, primaryComboSearch, primaryComboTeleportEnd, primaryComboAfterAttackTrigger));


	// Spawns a Potato 1.5 units ahead, the same offset the search circle uses below.
	potatoSpawnComponent = new SpawnUnitComponent(this, potatoPool, secondaryComboOffsetDist);

	// multipleHit and reHit allow the spawned potatoes, added one per cast, to be hit again on
	// later casts.
	TargetTracker secondaryComboTracker = new TargetTracker(multipleHit: true, reHit: true);

	// Adds the unit most recently spawned by potatoSpawnComponent to the tracker.
	TriggerComponent secondaryComboSpawnTrackerTrigger = new TriggerComponent(TriggerComponent.Type.Start,
	    new DelegateTrigger(() => {
		secondaryComboTracker.AddTarget(potatoSpawnComponent.GetLastSpawnedUnit());
	    }));

	ObjectPool<Splat> secondaryComboSplatPool = new ObjectPool<Splat>("CircularAttackSplat", 5);
	ISearchArea secondaryComboSearchArea = new CircularSearchArea(secondaryComboRadius);
	ActionPlacement secondaryComboPlacement = new ActionPlacement(secondaryComboOffsetDist);

	// Deals 0 damage with a radial push of 15 and a knockup visual, and is given the tracker
	// holding the spawned potatoes.
	SearchExecuteComponent secondaryComboSearch = new SearchExecuteComponent(
	    this, 
	    secondaryComboSplatPool, 
	    secondaryComboSearchArea, 
	    secondaryComboPlacement, 
	    new ActionEffect[]{
		new DamageEffect(new DamageEffect.Push(15, DamageEffect.PushType.Radial), 0, visualType: DamageEffect.DamageVisualType.Knockup)
	    },
	    secondaryComboTracker);

	AnimationTriggerComponent secondaryComboAnimation = new AnimationTriggerComponent(this, "Potato", true);

	SecondaryCombo = new Action(this, 0,
	    new ActionStage(ActionStage.Type.Execute, secondaryComboTime,
	    potatoSpawnComponent, secondaryComboAnimation, secondaryComboSpawnTrackerTrigger, secondaryComboSearch));


	// A half circle (π radians) of radius 2.5, placed 0.25 units ahead.
	ObjectPool<Splat> secondaryChargedComboSplatPool = new ObjectPool<Splat>("RadialAttackSplat180", 5);
	ISearchArea secondaryChargedComboSearchArea = new SectorSearchArea(secondaryChargedComboRadius, Mathf.PI);
	ActionPlacement secondaryChargedComboPlacement = new ActionPlacement(primaryOffsetDist);

	SearchExecuteComponent secondaryChargedComboSearch = new SearchExecuteComponent(
	    this, 
	    secondaryChargedComboSplatPool, 
	    secondaryChargedComboSearchArea, 
	    secondaryChargedComboPlacement, 
	    new DamageEffect(new DamageEffect.Push(15, DamageEffect.PushType.Radial), showSplats: false));

	AnimationTriggerComponent secondaryChargedComboStart = new AnimationTriggerComponent(this, "Kick", true);
	AnimationTriggerComponent secondaryChargedComboStop = new AnimationTriggerComponent(this, "Kick", false);

	ActionComponent secondaryChargedComboPivotsOff = new DisablePivotsComponent(this, 10000);

	SecondaryChargedCombo = new Action(this, 180,
	    new ActionStage(ActionStage.Type.Execute, secondaryChargedComboTime, secondaryChargedComboSearch, secondaryChargedComboStart, secondaryChargedComboStop, secondaryChargedComboPivotsOff));

	usePrimaryCombo = true;
	useSecondaryCombo = true;
	useSecondaryChargedCombo = true;
    }


    protected override void SetAnimationTimes()
    {
	// Each value is a duration divided by ActionHaste, so higher haste plays the animation faster.
	animations.SetAnimationTime("ChannelSpeed", primaryChannelTime / ActionHaste);
	animations.SetAnimationTime("AttackSpeed", primaryAttackTime / ActionHaste);

	// The same speed is set for the true and false variants, matching the Meditate start and stop
	// triggers.
	animations.SetAnimationTime("MeditateSpeed", secondaryExecuteTime / ActionHaste);
	animations.SetAnimationTime("MeditateSpeed", secondaryExecuteTime / ActionHaste, false);

	animations.SetAnimationTime("PotatoSpeed", secondaryComboTime / ActionHaste);

	animations.SetAnimationTime("FlipChannelSpeed", primaryChargedChannelTime / ActionHaste);
	animations.SetAnimationTime("FlipExecuteSpeed", primaryChargedAttackTime / ActionHaste);
	animations.SetAnimationTime("FlipSpeed", primaryChargedJumpTime / ActionHaste);
	animations.SetAnimationTime("FlipSpeed", primaryChargedJumpTime / ActionHaste, false);

	animations.SetAnimationTime("KickSpeed", secondaryChargedComboTime / ActionHaste);
	animations.SetAnimationTime("KickSpeed", secondaryChargedComboTime / ActionHaste, false);

	// The true variant follows the 0.125 s strike stage where Teleport true fires, and the false
	// variant follows the 0.5 s teleport stage where Teleport false fires.
	animations.SetAnimationTime("TeleportSpeed", primaryAttackTime / ActionHaste);
	animations.SetAnimationTime("TeleportSpeed", primaryComboTeleportTime / ActionHaste, false);
    }


    private void Start()
    {
	AINamesType = typeof(BlueberryAI.Type);
    }


    protected override void CreateAI()
    {
	defaultInput = BlueberryAI.CreateAI(this, AIType);
    }


    /// <summary>
    /// Returns 10000 whatever the current action is.
    /// </summary>
    public override float DangerRange()
    {
	return 10000f;
    }


    private float GetPrimaryMoveRange()
    {
	return primaryForwardMoveComponent.GetRemainingMove();
    }


    /// <summary>
    /// During the primary, returns the remaining lunge minus the collider radius plus 1.5. During
    /// the secondary it returns 0. Otherwise it returns 1.25 − r + 1.5 = 2.75 − r for a collider
    /// radius r.
    /// </summary>
    public float AIRangedPotatoMoveDist()
    {
	if (CurrentAction == PrimaryAction)
	{
	    return GetPrimaryMoveRange() - collisionAgent.GetColliderRadius() + secondaryComboOffsetDist;
	}
	if (CurrentAction == SecondaryAction)
	{
	    return 0;
	}
	return primaryTravelDistance - collisionAgent.GetColliderRadius() + secondaryComboOffsetDist;
    }


    /// <summary>
    /// Also recycles the potato that is bound but has not yet applied its buff.
    /// </summary>
    public override void OnRecycle()
    {
	base.OnRecycle();

	if (previewPotato != null)
	    previewPotato.Recycle();
    }


    /// <summary>
    /// Filled by the secondary and read by BuffPotato to space orbits. previewPotato is the potato
    /// still channelling and is cleared once its buff is added.
    /// </summary>
    public List<BuffPotato> potatoes = new List<BuffPotato>();
    public BuffPotato previewPotato;
}
