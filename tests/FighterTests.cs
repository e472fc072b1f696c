using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fighter's six actions through their real inputs against a dummy, and the action rules they rest on.
/// </summary>
public class FighterTests
{
    ActionUnit fighter, dummy;
    Pad pad;
    Action last;
    /// <summary>
    /// Per action run: the dummy's health lost and pushes taken (velocity jumps) until the next action starts.
    /// </summary>
    Dictionary<Action, (int, int)> seen = new Dictionary<Action, (int, int)>();

    void Spawn(string name)
    {
        Kit.Fresh();
        seen.Clear();
        last = null;
        fighter = Scene.Spawn(name, Unit.Team.Player, new Vector3(0, 0, -5));
        dummy = Scene.Spawn("TemplateUnit", Unit.Team.Enemy, new Vector3(0, 0, -3));
        pad = Kit.Drive(fighter);
    }

    /// <summary>
    /// Puts the dummy z ahead of the fighter (behind when negative), healed; reset first puts the fighter back.
    /// </summary>
    void Dummy(float z, bool reset = false)
    {
        if (reset)
        {
            fighter.transform.position = new Vector3(0, 0, -5);
        }
        dummy.transform.position = new Vector3(0, 0, fighter.transform.position.z + z);
        dummy.Heal(10);
    }

    float Push()
    {
        return ((Vector3)Scene.Get(Scene.Get(dummy, "collisionAgent"), "velocity")).magnitude;
    }

    /// <summary>
    /// Holds the buttons in keys ('p', 's') for the seconds, frame by frame, or until the action runs.
    /// </summary>
    void Hold(string keys, float seconds, Action until = null)
    {
        pad.primary = keys.Contains('p');
        pad.secondary = keys.Contains('s');
        for (float t = 0; t < seconds && (until == null || fighter.CurrentAction != until); t += 1f / 60f)
        {
            Action a = fighter.CurrentAction ?? last;
            int h = Kit.Health(dummy);
            float v = Push();
            EngineLoop.RunFrame(1f / 60f);
            if (a != null)
            {
                var (d, p) = seen.GetValueOrDefault(a);
                seen[a] = (d + h - Kit.Health(dummy), p + (Push() > v + 1 ? 1 : 0));
            }
            last = fighter.CurrentAction ?? a;
        }
    }

    /// <summary>
    /// Presses the first button for a frame, then the second for a frame while the first's action runs.
    /// </summary>
    void Combo(string first, string second, float wait = 2)
    {
        Hold(first, .01f);
        Hold(second, .01f);
        Hold("", wait);
    }

    void Hit(Action a, int damage, int pushes)
    {
        Assert.Equal((damage, pushes), seen.GetValueOrDefault(a, (-1, -1)));
    }

    [Fact]
    public void Apple()
    {
        Spawn("Apple");
        Combo("p", "s");
        Dummy(2, true);
        Hold("p", 1.4f);
        Combo("p", "ps", 1);
        Dummy(2, true);
        Combo("s", "p");
        Hit(fighter.PrimaryAction, 1, 1);
        Hit(fighter.SecondaryCombo, 2, 0);
        Hit(fighter.PrimaryChargedAction, 1, 0);
        Hit(fighter.SecondaryChargedCombo, 0, 1);
        Hit(fighter.SecondaryAction, 0, 0);
        Hit(fighter.PrimaryCombo, 1, 0);
    }

    [Fact]
    public void Blueberry()
    {
        Spawn("Blueberry");
        // The charged dash hits the dummy far ahead and flips; the kick hits behind.
        Dummy(9);
        Hold("p", 1.45f);
        Dummy(-1.5f);
        Combo("p", "ps", 1);
        Dummy(5, true);
        List<BuffPotato> potatoes = ((Blueberry)fighter).potatoes;
        Hold("s", .01f);
        Assert.Single(potatoes);
        Combo("", "p");
        Assert.Empty(potatoes);
        Dummy(2, true);
        Combo("p", "s");
        Hit(fighter.PrimaryAction, 1, 1);
        Hit(fighter.SecondaryCombo, 0, 1);
        // The dash only triggers the flip; neither deals damage.
        Hit(fighter.PrimaryChargedAction, 0, 0);
        Hit(fighter.SecondaryChargedCombo, 1, 1);
        Hit(fighter.SecondaryAction, 0, 0);
        Hit(fighter.PrimaryCombo, 1, 1);
    }

    [Fact]
    public void Peach()
    {
        Spawn("Peach");
        Combo("p", "s");
        Dummy(2, true);
        Hold("p", 1.4f);
        Combo("p", "ps", 1);
        Dummy(2, true);
        Hold("s", .01f);
        Hold("p", .01f);
        Hold("", .2f);
        // The dummy's hit lands in the combo's ready stage: countered, the swing's 2 damage at once,
        // then the slam.
        Assert.Same(fighter.PrimaryCombo, fighter.CurrentAction);
        int h = Kit.Health(dummy);
        fighter.Damage(1, null, dummy, null, Vector3.zero);
        Assert.Equal(2, h - Kit.Health(dummy));
        Hold("", 1);
        Assert.Equal(10, Kit.Health(fighter));
        Hit(fighter.PrimaryAction, 1, 1);
        Hit(fighter.SecondaryCombo, 1, 1);
        Hit(fighter.PrimaryChargedAction, 1, 1);
        Hit(fighter.SecondaryChargedCombo, 1, 1);
        Hit(fighter.SecondaryAction, 0, 1);
        Hit(fighter.PrimaryCombo, 1, 1);
        // Near the open edge the back-step would start a fall: she stands her ground instead.
        fighter.transform.position = new Vector3(-13.9f, 0, 0);
        pad.aimDirection = Vector3.right;
        Hold("p", .01f);
        Hold("", 1);
        Assert.Equal(-13.9f, fighter.transform.position.x, 3);
    }

    [Fact]
    public void Pear()
    {
        Spawn("Pear");
        Hold("p", .01f);
        Hold("s", .01f);
        // The slam lands 3.5 past the 4-unit jump.
        Hold("", 1, fighter.SecondaryCombo);
        Dummy(7.5f);
        Hold("", 1.5f);
        Dummy(2, true);
        Hold("p", 1.7f);
        Hold("ps", .01f);
        // The reverse sweep hits behind.
        Hold("", 1, fighter.SecondaryChargedCombo);
        Dummy(-2);
        Hold("", 1);
        // The missile lands 8.9 ahead; its blast pushes the dummy standing just short of it.
        Dummy(8.4f, true);
        Hold("s", 1.5f);
        Hold("", 1.6f);
        Scene.Set(fighter, "health", 5);
        Combo("s", "p", 1);
        Assert.Equal(6, Kit.Health(fighter));
        Hit(fighter.PrimaryAction, 1, 0);
        Hit(fighter.SecondaryCombo, 3, 1);
        Hit(fighter.PrimaryChargedAction, 1, 1);
        Hit(fighter.SecondaryChargedCombo, 1, 1);
        Hit(fighter.SecondaryAction, 0, 1);
        Hit(fighter.PrimaryCombo, 0, 0);
    }

    [Fact]
    public void Strawberry()
    {
        Spawn("Strawberry");
        Combo("p", "s");
        Dummy(2, true);
        Hold("p", 1.5f);
        Combo("p", "ps", 1.5f);
        // The grapple pulls her to the dummy; only then does the leap combo run.
        Dummy(6, true);
        Hold("s", .01f);
        Hold("", .2f);
        Hold("p", .01f);
        Hold("", 1, fighter.PrimaryCombo);
        Assert.InRange(dummy.transform.position.z - fighter.transform.position.z, 0, 1.5f);
        float z = fighter.transform.position.z;
        Hold("", 1);
        Assert.InRange(fighter.transform.position.z - z, 4.5f, 5.5f);
        Hit(fighter.PrimaryAction, 1, 1);
        Hit(fighter.SecondaryCombo, 1, 1);
        Hit(fighter.PrimaryChargedAction, 1, 1);
        Hit(fighter.SecondaryChargedCombo, 1, 1);
        Hit(fighter.SecondaryAction, 0, 0);
        Hit(fighter.PrimaryCombo, 0, 0);
    }

    [Fact]
    public void CooldownCountsFromStartAndCdrShortensIt()
    {
        Spawn("Apple");
        Hold("s", .01f);
        Hold("", .1f);
        // A second press during the 0.2 s roll does not restart it.
        Hold("s", .01f);
        Hold("", .15f);
        Assert.Null(fighter.CurrentAction);
        // 5.4 s after the start: the 5.5 s cooldown still runs.
        Hold("", 5.1f);
        Hold("s", .01f);
        Assert.Null(fighter.CurrentAction);
        Hold("", .15f);
        fighter.CDR = .5f;
        Hold("s", .01f);
        Assert.Same(fighter.SecondaryAction, fighter.CurrentAction);
        // With CDR 0.5 the cooldown is 2.75 s.
        Hold("", 2.55f);
        Hold("s", .01f);
        Assert.Null(fighter.CurrentAction);
        Hold("", .25f);
        Hold("s", .01f);
        Assert.Same(fighter.SecondaryAction, fighter.CurrentAction);
    }

    [Fact]
    public void HasteHalvesStagesAndAnimationTimes()
    {
        Spawn("Apple");
        Animator animator = (Animator)Scene.Get(fighter.animations, "animator");
        Assert.Equal(5, animator.GetFloat("RollSpeed"), 3);
        fighter.SetActionHaste(2);
        Assert.Equal(10, animator.GetFloat("RollSpeed"), 3);
        Hold("s", .01f);
        Hold("", .04f);
        Assert.Same(fighter.SecondaryAction, fighter.CurrentAction);
        // The 0.2 s roll ends after 0.1 s.
        Hold("", .06f);
        Assert.Null(fighter.CurrentAction);
    }

    [Fact]
    public void CombosWaitTheirTurnAndHoldChargesOnlyWhenHeld()
    {
        // A combo pressed early waits, then cuts the action after its first finishOnExecuteComplete
        // stage: Pear's weak hit at 0.7 s, before her strong hit (0.8 s).
        Spawn("Pear");
        Hold("p", .01f);
        Hold("s", .01f);
        Assert.True((bool)Scene.Get(fighter, "secondaryCombo"));
        Hold("", .62f);
        Assert.Same(fighter.PrimaryAction, fighter.CurrentAction);
        Hold("", .07f);
        Assert.Same(fighter.SecondaryCombo, fighter.CurrentAction);
        // Released during Hold: the hold ends, the shot goes (0.25 s) and nothing turns charged.
        Spawn("Strawberry");
        Hold("p", .6f);
        Hold("", .2f);
        Assert.Same(fighter.PrimaryAction, fighter.CurrentAction);
        Hold("", .1f);
        Assert.Null(fighter.CurrentAction);
        Hold("", 1);
        Assert.False(seen.ContainsKey(fighter.PrimaryChargedAction));
        // A combo whose use flag is off does not start.
        Spawn("Apple");
        Scene.Set(fighter, "useSecondaryCombo", false);
        Combo("p", "s");
        Assert.False((bool)Scene.Get(fighter, "secondaryCombo"));
        Assert.False(seen.ContainsKey(fighter.SecondaryCombo));
        Assert.False(seen.ContainsKey(fighter.SecondaryAction));
    }

    [Fact]
    public void ConditionalStagesRunOnlyOnHit()
    {
        // Blueberry's flip follows only a dash that hit: with the dummy behind, the action ends
        // after the dash (0.2 s), on the ground and not invulnerable.
        Spawn("Blueberry");
        Dummy(-3);
        Hold("p", 2, fighter.PrimaryChargedAction);
        Hold("p", .15f);
        Assert.Same(fighter.PrimaryChargedAction, fighter.CurrentAction);
        Hold("p", .1f);
        Assert.Null(fighter.CurrentAction);
        Assert.Equal(0, fighter.transform.position.y);
        Assert.True((float)Scene.Get(fighter, "invulnerabilityTime") <= 0);
        // With the dummy in the dash's area the flip runs: airborne and invulnerable.
        Hold("", 1);
        Dummy(9, true);
        Hold("p", 2, fighter.PrimaryChargedAction);
        Hold("p", .3f);
        Assert.Same(fighter.PrimaryChargedAction, fighter.CurrentAction);
        Assert.True(fighter.transform.position.y > .5f);
        Assert.True((float)Scene.Get(fighter, "invulnerabilityTime") > 0);
        // Peach's combo with nothing hitting her skips swing and slam, but plays the end stage.
        Spawn("Peach");
        Dummy(-5);
        Hold("s", .01f);
        Hold("p", .01f);
        Hold("", 1, fighter.PrimaryCombo);
        Hold("", .35f);
        Assert.Null(fighter.CurrentAction);
        Animator animator = (Animator)Scene.Get(fighter.animations, "animator");
        Assert.Equal("EndFlipEarly", animator.GetCurrentState(0));
        // Strawberry's leap needs a grapple hit: after a miss she stays where the hook left her.
        Spawn("Strawberry");
        Dummy(-3);
        Combo("s", "p");
        Assert.Equal(-5, fighter.transform.position.z, 3);
    }

    [Fact]
    public void StunEndsTheActionAndBlocksInput()
    {
        Spawn("Apple");
        Hold("p", .01f);
        Hold("", .1f);
        fighter.Stun(.5f);
        Assert.Null(fighter.CurrentAction);
        Hold("s", .01f);
        Assert.Null(fighter.CurrentAction);
        Hold("", .5f);
        // The stopped attack never hit; after the stun input works again.
        Assert.Equal(10, Kit.Health(dummy));
        Hold("s", .01f);
        Assert.Same(fighter.SecondaryAction, fighter.CurrentAction);
    }
}
