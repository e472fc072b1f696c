/*
 * Builds this unit's abilities once, in OnFirstTimeLoadForPlay, out of component objects: a
 * missile primary and its charged form, a grappling-hook secondary, two combos and a three-missile
 * charged combo. Each ability is an Action made of timed stages. Components created once are
 * shared between stages and between actions, and their state links them: the hook's hit tracker
 * gates both the grapple pull and the leap combo. Effects that need their casting action are
 * created first and bound with SetCastingAction once the Action exists. SetAnimationTimes passes
 * the same timing constants, divided by ActionHaste, to the animator.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class Strawberry : ActionUnit
{
    /// <summary>
    /// Primary timing and geometry. The channel time also sets ChannelSpeed in SetAnimationTimes,
    /// after parryDuration is subtracted from it.
    /// </summary>
    public static float primaryChannelTime = 0.4f;
    private static float primaryHoldTime = 1.0f;
    private static float primaryLaunchMissileTime = 0.25f;
    private static float primaryCooldown = 1.0f;
    private static float primaryOffsetDist = 0.25f;
    public static float primaryRange = 7f;
    /// <summary>
    /// The AI range is 0.75 beyond the real reach, so 7 + 0.75 = 7.75. Field initializers run in
    /// text order, so primaryRange must stay declared above this line.
    /// </summary>
    public static float AIPrimaryRange = primaryRange + 0.75f;
    private static float primaryMissileSpeed = 22f;

    /// <summary>
    /// Values for the charged shot. The AI range works out to 10 + 0.75 = 10.75. The charged combo
    /// also uses this range and speed.
    /// </summary>
    public static float primaryChargedRange = 10f;
    public static float AIPrimaryChargedRange = primaryChargedRange + 0.75f;
    private static float primaryChargedChannelTime = 0.25f;
    private static float primaryChargedMissileSpeed = 30f;

    private static float secondaryChargedChannelTime = 0.5f;

    /// <summary>
    /// Grapple timing. The grapple time sets both the grapple stage length and the invulnerability
    /// granted during the pull.
    /// </summary>
    private static float secondaryReadyTime = 0.125f;
    private static float secondaryCooldown = 8f;
    private static float secondaryGrappleTime = 0.25f;
    public static float secondaryRange = 12.5f;

    /// <summary>
    /// Second combo. The attack and jump lengths are each divided by their times to get the move
    /// speeds below.
    /// </summary>
    private static float secondaryComboChannelTime = 0.1f;
    private static float secondaryComboAttackTime = 0.15f;
    private static float secondaryComboJumpTime = 0.45f;
    public static float secondaryComboAttackLength = 5.5f;
    private static float secondaryComboJumpLength = 6f;
    private static float secondaryComboOffsetDist = 0.55f;

    /// <summary>
    /// First combo, the leap: 5 units covered over 0.4 gives a move speed of 12.5.
    /// </summary>
    private static float primaryComboChannelTime = 0.025f;
    private static float primaryComboJumpTime = 0.4f;
    public static float primaryComboDistance = 5f;
    private static float primaryComboOffsetDist = 0.25f;

    /// <summary>
    /// Push strength shared by every carrot missile effect.
    /// </summary>
    private static float carrotPushAmount = 8f;

    /// <summary>
    /// Spawn transforms for the missiles. The first is shared by the primary, the charged primary
    /// and the centre missile of the charged combo. The second and third serve only the angled side
    /// missiles.
    /// </summary>
    [SerializeField] Transform carrotTransform;
    [SerializeField] Transform carrotTransform2;
    [SerializeField] Transform carrotTransform3;
    [SerializeField] Transform grapplingHookTransform;

    /// <summary>
    /// Line drawn to the hook. The delegate triggers below show it, aim it and hide it.
    /// </summary>
    [SerializeField] FacingTargetConstraint grappleString;

    [SerializeField] public Missile carrotMissileFromPrefab;

    // I am so sorry for this monstrosity.
    protected override void OnFirstTimeLoadForPlay()
    {
        base.OnFirstTimeLoadForPlay();

        SearchChannelComponent channelSearchAttackComponent = new SearchChannelComponent(
            this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(1f, primaryRange),
            new ActionPlacement(primaryOffsetDist),
            true);
        // The hold stage wraps the same search component the channel stage uses, so both stages
        // share one search.
        SearchHoldComponent searchHoldComp = new SearchHoldComponent(channelSearchAttackComponent, true);

        // The effect is built before the Action that owns it, because the Action needs the
        // launcher and the launcher needs the effect. It is bound to its Action only after that
        // Action exists.
        DamageEffect pushEffect = new DamageEffect(new DamageEffect.Push(carrotPushAmount, DamageEffect.PushType.ActionFacing), 1);
        LaunchMissileComponent launchMissileComponent = new LaunchMissileComponent(
            this,
            new ObjectPool<Missile>("CarrotMissile", 5),
            (MissileComponent)(new EffectBasedMissileComponent(pushEffect)),
            primaryMissileSpeed,
            primaryRange,
            primaryOffsetDist,
            startAttached: true,
            applyFriction: true,
            placementTransform: carrotTransform);

        AnimationTriggerComponent playChannelComponent = new AnimationTriggerComponent(this, "Channel");
        AnimationTriggerComponent playExecuteComponent = new AnimationTriggerComponent(this, "Attack");
        // Stages are passed in the order cooldown, channel, hold, execute. The execute stage
        // carries finishOnExecuteComplete, and the animation triggers ride on the channel and
        // execute stages.
        PrimaryAction = new Action(this, 0f,
            new ActionStage(ActionStage.Type.Cooldown, primaryCooldown),
            new ActionStage(ActionStage.Type.Channel, primaryChannelTime, channelSearchAttackComponent, playChannelComponent),
            new ActionStage(ActionStage.Type.Hold, primaryHoldTime, searchHoldComp),
            new ActionStage(ActionStage.Type.Execute, primaryLaunchMissileTime, launchMissileComponent, playExecuteComponent, finishOnExecuteComplete: true));
        // This closes the construction cycle described above. Without this call the push effect
        // has no casting action.
        pushEffect.SetCastingAction(PrimaryAction);

        // This search covers the longer charged rectangle. It uses the same positional arguments
        // as the three charged-combo searches further down.
        SearchExecuteComponent singleTargetExecuteComponent = new SearchExecuteComponent(
            this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(1f, primaryChargedRange),
            new ActionPlacement(primaryOffsetDist),
            null,
            null,
            3,
            true,
            SearchExecuteComponent.Type.Fixed);
        DamageEffect pushEffect2 = new DamageEffect(new DamageEffect.Push(carrotPushAmount, DamageEffect.PushType.ActionFacing), 1);
        LaunchMissileComponent launchMissileComponent2 = new LaunchMissileComponent(
            this,
            new ObjectPool<Missile>("CarrotMissile", 5),
            (MissileComponent)(new EffectBasedMissileComponent(pushEffect2)),
            primaryChargedMissileSpeed,
            primaryChargedRange,
            primaryOffsetDist,
            startAttached: true,
            applyFriction: true,
            placementTransform: carrotTransform);
        // The charged primary has no cooldown or hold stage. It reuses playExecuteComponent from
        // the normal primary.
        PrimaryChargedAction = new Action(this, 0f,
            new ActionStage(ActionStage.Type.Channel, primaryChargedChannelTime, singleTargetExecuteComponent),
            new ActionStage(ActionStage.Type.Execute, primaryLaunchMissileTime, launchMissileComponent2, playExecuteComponent, finishOnExecuteComplete: true));
        pushEffect2.SetCastingAction(PrimaryChargedAction);

        // The pull move starts with zero speed and duration. The same instance goes to
        // GrappleComponent and is run again in the pull stage.
        MoveComponent grappleRecoil = new MoveComponent(this, 0, 0, 0, true, true, true);
        // One trigger is shared by the grapple component and the miss delegate below, so the hit
        // path and the miss path have a common way out of the long hook stage.
        AdvanceStageTrigger secondarySingleTrigger = new AdvanceStageTrigger(this, true, 1);
        GrappleComponent grappleComponent = new GrappleComponent(grappleRecoil, secondarySingleTrigger, secondaryGrappleTime);

        // Records whether the hook hit anything. HitAny() is read by the miss delegate, by the
        // pull stage's predicate and by PrimaryCombo's predicate.
        MissileTrackHitComponent secondaryTrackHitComponent = new MissileTrackHitComponent();

        // Hides the string when the hook missile finishes.
        DelegateTrigger returnStringTrigger = new DelegateTrigger(() => { grappleString.gameObject.SetActive(false); });

        MissileComponent grappleStringComponent = new EffectBasedMissileComponent(new TriggerEffect(TriggerEffect.Type.Finish, returnStringTrigger));
        MissileComponent triggerSecondaryStageMissileComponent = new EffectBasedMissileComponent(
            new TriggerEffect(TriggerEffect.Type.Finish, new DelegateTrigger(() =>
            {
                // When the hook finishes without hitting anything, the shared trigger fires so the
                // action does not sit in the 1000-long stage.
                if (!secondaryTrackHitComponent.HitAny())
                {
                    secondarySingleTrigger.Trigger();
                }
            }))
            );

        // The hook's missile components are the hit tracker, the grapple, the string hider and the
        // miss check. It flies at a speed of 40 out to secondaryRange 12.5.
        LaunchMissileComponent secondaryMissileComponent = new LaunchMissileComponent(
            this,
            new ObjectPool<Missile>("GrapplingHook", 5),
            new MissileComponent[] { secondaryTrackHitComponent, grappleComponent, grappleStringComponent, triggerSecondaryStageMissileComponent },
            40f,
            secondaryRange,
            primaryOffsetDist,
            startAttached: true,
            placementTransform: grapplingHookTransform,
            addTargetingFeedback: true);

        // Recycles the last hook missile when the pull stage finishes. The null check covers the
        // case where no hook has been launched.
        DelegateTrigger returnVisTrigger = new DelegateTrigger(() =>
        {
            Missile lastMissile = secondaryMissileComponent.GetLastMissile();
            if (lastMissile != null)
            {
                lastMissile.Recycle();
            }
        });

        // When the hook stage starts, this shows the string and points its first target at the
        // visual root of the last launched hook.
        DelegateTrigger showAllTriggers = new DelegateTrigger(() => { grappleString.gameObject.SetActive(true); grappleString.targets[0] = secondaryMissileComponent.GetLastMissile().GetVisualRoot(); });


        ActionComponent returnTrigger = new TriggerComponent(TriggerComponent.Type.Finish, returnVisTrigger);
        ActionComponent showAllTrigger = new TriggerComponent(TriggerComponent.Type.Start, showAllTriggers);

        // Invulnerability lasts as long as the pull stage, 0.25.
        ActionComponent grappleInvincComponent = new AddInvulnerabilityComponent(this, secondaryGrappleTime);

        AnimationTriggerComponent playChannelSecondaryComponent = new AnimationTriggerComponent(this, "GrappleChannel");
        AnimationTriggerComponent playExecuteSecondaryComponent = new AnimationTriggerComponent(this, "Grapple");
        // The short closing stage returns the animator to Idle.
        TriggerComponent secondaryComponent = new TriggerComponent(TriggerComponent.Type.Start, new DelegateTrigger(() => { animations.SwitchTo("Idle"); }));
        // Nodes are chained with + into cooldown, then the 0.125 ready stage, then the 1000-long
        // hook stage. After that comes the pull stage, guarded by the hook-hit predicate, and last
        // the 0.01 Idle stage. The nested parentheses set how the chain is grouped.
        SecondaryAction = new Action(this, 0,
            (ActionStageNode)new ActionStage(ActionStage.Type.Cooldown, secondaryCooldown)
            + ((ActionStageNode)new ActionStage(ActionStage.Type.Execute, secondaryReadyTime, playChannelSecondaryComponent)
            + ((ActionStageNode)new ActionStage(ActionStage.Type.Execute, 1000f, secondaryMissileComponent, showAllTrigger)
            + (new ActionStageNode(() => { return secondaryTrackHitComponent.HitAny(); },
            new ActionStage(ActionStage.Type.Execute, secondaryGrappleTime, grappleRecoil, grappleInvincComponent, returnTrigger, playExecuteSecondaryComponent))
            + (ActionStageNode)new ActionStage(ActionStage.Type.Execute, 0.01f, secondaryComponent)))));
        // End insanity.

        // Combo time.
        // First jump.
        MoveComponent jumpComponent = new MoveComponent(this, primaryComboDistance / primaryComboJumpTime, primaryComboJumpTime, 0f, true, true, false);
        // Jump height 2.25 goes with the 12.5 forward move over 0.4. The Leap trigger carries the
        // extra false argument, like the second SecondaryComboJump trigger.
        JumpComponent jump = new JumpComponent(this, 2.25f);
        AnimationTriggerComponent playChannelSecondaryJumpComponent = new AnimationTriggerComponent(this, "LeapChannel");
        AnimationTriggerComponent playExecuteSecondaryJumpComponent = new AnimationTriggerComponent(this, "Leap", false);

        // The leap's first node is guarded by the secondary hook's HitAny(), so this combo depends
        // on the hit state left by the last grapple.
        PrimaryCombo = new Action(this, 0,
            new ActionStageNode(() => { return secondaryTrackHitComponent.HitAny(); },
            new ActionStage(ActionStage.Type.Execute, primaryComboChannelTime, playChannelSecondaryJumpComponent))
            + (ActionStageNode)new ActionStage(ActionStage.Type.Execute, primaryComboJumpTime, jumpComponent, jump, playExecuteSecondaryJumpComponent));

        // Second jump.
        MoveComponent secondaryJumpComponent = new MoveComponent(this, secondaryComboAttackLength / secondaryComboAttackTime, secondaryComboAttackTime, 0f, true, true, false);
        // The forward attack move is 5.5 / 0.15 ≈ 36.67. This backward move is −(6 / 0.45) ≈
        // −13.33, opposite in sign to the attack move.
        MoveComponent secondaryJumpComponent2 = new MoveComponent(this, -secondaryComboJumpLength / secondaryComboJumpTime, secondaryComboJumpTime, 0f, true, true, false);
        // The wider 1.5 rectangle reaches the full 5.5 attack length. Its placement is given both
        // combo move components.
        SearchChannelComponent channelSearchAttackComponent2 = new SearchChannelComponent(
            this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5), 
            new RectangularSearchArea(1.5f, secondaryComboAttackLength),
            new ActionPlacement(secondaryComboOffsetDist, new IDecayToMoveComp[] { secondaryJumpComponent, secondaryJumpComponent2 }, 0f, true),
            false);
        // The recoil push of 20 is much stronger than the carrot push of 8.
        ActionEffect secondaryComboRecoil = new DamageEffect(new DamageEffect.Push(20f, DamageEffect.PushType.ActionFacing), 1);
        // A separate AdvanceStageTrigger, fired on impact by the combo attack's search.
        ActionEffect resetPrimaryCooldown = new TriggerEffect(TriggerEffect.Type.Impact,
            new AdvanceStageTrigger(this, true, 1));
        SearchExecuteComponent secondaryComboExecuteComponent = new SearchExecuteComponent(channelSearchAttackComponent2, secondaryComboRecoil, resetPrimaryCooldown);
        JumpComponent secondJump = new JumpComponent(this, 3);
        ActionComponent secondJumpInvincComponent = new AddInvulnerabilityComponent(this, secondaryComboJumpTime);
        AnimationTriggerComponent playChannelComboAttackComponent = new AnimationTriggerComponent(this, "SecondaryComboChannel");
        AnimationTriggerComponent playExecuteComboAttackComponent = new AnimationTriggerComponent(this, "SecondaryComboAttack");
        AnimationTriggerComponent loopComboAttackComponent = new AnimationTriggerComponent(this, "Walk", false);
        // Returns the animator to Idle after secondaryComboAttackTime, which is 0.15.
        AnimationTriggerComponent endComboAttackComponent = new AnimationTriggerComponent(this, "Idle", false, secondaryComboAttackTime);
        AnimationTriggerComponent playChannelComboJumpComponent = new AnimationTriggerComponent(this, "SecondaryComboJump");
        AnimationTriggerComponent playExecuteComboJumpComponent = new AnimationTriggerComponent(this, "SecondaryComboJump", false);
        // Pivots are disabled for the 0.45 jump, the same span as the jump's invulnerability.
        DisablePivotsComponent disablePivotsComponent = new DisablePivotsComponent(this, secondaryComboJumpTime);
        // Three nodes: channel, then the forward attack, then the backward jump. The jump runs
        // under the predicate secondaryComboExecuteComponent.HitTargets().
        SecondaryCombo = new Action(this, 0,
            (ActionStageNode)new ActionStage(ActionStage.Type.Execute, secondaryComboChannelTime, channelSearchAttackComponent2, playChannelComboAttackComponent)
            + ((ActionStageNode)new ActionStage(ActionStage.Type.Execute, secondaryComboAttackTime, secondaryComboExecuteComponent, secondaryJumpComponent, playExecuteComboAttackComponent, loopComboAttackComponent, endComboAttackComponent, finishOnExecuteComplete: true)
            + new ActionStageNode(() => { return secondaryComboExecuteComponent.HitTargets(); },
            new ActionStage(ActionStage.Type.Execute, secondaryComboJumpTime, secondJumpInvincComponent, secondaryJumpComponent2, secondJump, playChannelComboJumpComponent, playExecuteComboJumpComponent, disablePivotsComponent))));

        // Charged combo time.
        SearchExecuteComponent singleTargetExecuteComponent2 = new SearchExecuteComponent(
            this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(1f, primaryChargedRange),
            new ActionPlacement(primaryOffsetDist),
            null,
            null,
            3,
            true,
            SearchExecuteComponent.Type.Fixed);
        // The third ActionPlacement argument is +20 here and −20 in the next search. These mirror
        // the angleOffset of the two side missiles.
        SearchExecuteComponent singleTargetExecuteComponent2b = new SearchExecuteComponent(
            this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(1f, primaryChargedRange),
            new ActionPlacement(primaryOffsetDist, new IDecayToMoveComp[] { }, 20f),
            null,
            null,
            3,
            true,
            SearchExecuteComponent.Type.Fixed);
        SearchExecuteComponent singleTargetExecuteComponent2c = new SearchExecuteComponent(
            this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(1f, primaryChargedRange),
            new ActionPlacement(primaryOffsetDist, new IDecayToMoveComp[] { }, -20f),
            null,
            null,
            3,
            true,
            SearchExecuteComponent.Type.Fixed);
        // All three charged-combo missiles share this one effect, so the single SetCastingAction
        // call below covers all three.
        DamageEffect pushEffect3 = new DamageEffect(new DamageEffect.Push(carrotPushAmount, DamageEffect.PushType.ActionFacing), 1);
        LaunchMissileComponent launchMissileComponent3 = new LaunchMissileComponent(
            this,
            new ObjectPool<Missile>("CarrotMissile", 5),
            (MissileComponent)(new EffectBasedMissileComponent(pushEffect3)),
            primaryChargedMissileSpeed,
            primaryChargedRange,
            primaryOffsetDist,
            startAttached: true,
            applyFriction: true,
            placementTransform: carrotTransform);
        // The left and right missiles launch from the second and third transforms at +20 and −20
        // degrees, alongside the straight missile from carrotTransform.
        LaunchMissileComponent launchMissileComponent4 = new LaunchMissileComponent(
            this,
            new ObjectPool<Missile>("CarrotMissile", 5),
            (MissileComponent)(new EffectBasedMissileComponent(pushEffect3)),
            primaryChargedMissileSpeed,
            primaryChargedRange,
            primaryOffsetDist,
            startAttached: true,
            applyFriction: true,
            placementTransform: carrotTransform2,
            angleOffset: 20f);
        LaunchMissileComponent launchMissileComponent5 = new LaunchMissileComponent(
            this,
            new ObjectPool<Missile>("CarrotMissile", 5),
            (MissileComponent)(new EffectBasedMissileComponent(pushEffect3)),
            primaryChargedMissileSpeed,
            primaryChargedRange,
            primaryOffsetDist,
            startAttached: true,
            applyFriction: true,
            placementTransform: carrotTransform3,
            angleOffset: -20f);
        AnimationTriggerComponent playChannelChargedComboComponent = new AnimationTriggerComponent(this, "ChargedComboChannel");
        // The first stage runs all three searches and the channel animation together. The second
        // launches all three missiles and finishes when execution completes.
        SecondaryChargedCombo = new Action(this, 0,
            new ActionStage(ActionStage.Type.Execute, secondaryChargedChannelTime, singleTargetExecuteComponent2, singleTargetExecuteComponent2b, singleTargetExecuteComponent2c, playChannelChargedComboComponent),
            new ActionStage(ActionStage.Type.Execute, primaryLaunchMissileTime, launchMissileComponent3, launchMissileComponent4, launchMissileComponent5, finishOnExecuteComplete: true));
        pushEffect3.SetCastingAction(SecondaryChargedCombo);

        // The combo flags are set last, after every combo Action has been assigned.
        usePrimaryCombo = true;
        useSecondaryCombo = true;
        useSecondaryChargedCombo = true;
    }

    protected override void SetAnimationTimes()
    {
        // Each value passed is a stage time divided by ActionHaste. For example, at a haste of 2,
        // AttackSpeed gets 0.25 / 2 = 0.125. ChannelSpeed first subtracts parryDuration, and
        // GuardSpeed gets that parryDuration portion.
        animations.SetAnimationTime("ChannelSpeed", (primaryChannelTime - parryDuration) / ActionHaste);
        animations.SetAnimationTime("AttackSpeed", primaryLaunchMissileTime / ActionHaste);
        animations.SetAnimationTime("GrappleChannelSpeed", secondaryReadyTime / ActionHaste);
        animations.SetAnimationTime("GrappleSpeed", secondaryGrappleTime / ActionHaste);
        animations.SetAnimationTime("GuardSpeed", parryDuration / ActionHaste);
        animations.SetAnimationTime("SecondaryComboChannelSpeed", secondaryComboChannelTime / ActionHaste);
        animations.SetAnimationTime("SecondaryComboAttackSpeed", secondaryComboAttackTime / ActionHaste);
        animations.SetAnimationTime("SecondaryComboJumpSpeed", secondaryComboJumpTime / ActionHaste);
        // The combo jump and Leap keys are each set twice, the second time with the extra false
        // argument.
        animations.SetAnimationTime("SecondaryComboJumpSpeed", secondaryComboJumpTime / ActionHaste, false);
        animations.SetAnimationTime("ChargedComboChannelSpeed", secondaryChargedChannelTime / ActionHaste);
        animations.SetAnimationTime("ChargedComboAttackSpeed", primaryLaunchMissileTime / ActionHaste);

        animations.SetAnimationTime("LeapChannelSpeed", primaryComboChannelTime / ActionHaste);
        animations.SetAnimationTime("LeapSpeed", primaryComboJumpTime / ActionHaste);
        animations.SetAnimationTime("LeapSpeed", primaryComboJumpTime / ActionHaste, false);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Gives the base class the StrawberryAI.Type enum, which lists the AI names this unit
        // accepts.
        this.AINamesType = typeof(StrawberryAI.Type);
    }

    protected override void CreateAI()
    {
        // Builds the default input from StrawberryAI using the unit's AIType.
        defaultInput = StrawberryAI.CreateAI(this, AIType);
    }

    public override float DangerRange()
    {
        // A constant 10000, returned whatever the unit's state.
        return 10000f;
    }
}
