/*
 * Checks unit rules by running the engine loop. Each test rebuilds the scene with Kit.Fresh and
 * spawns units from prefabs. It then acts on them, either directly through Damage, Heal or
 * AddBuff, or through a Pad whose buttons are set for a frame. Kit.Run then advances time, and the
 * test checks health, buffs, positions and animator states. Hits are observed through a recording
 * buff added by Record. Its entries read damage, then visual type, then kill text, so the order of
 * hits on one unit can be compared exactly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Team = Unit.Team;

public class UnitTests
{
    /// <summary>
    /// The hits a fighter takes, as "damage visual text", seen by a buff that lets them through.
    /// </summary>
    class Log : List<string>
    {
        /// <summary>
        /// Adds one entry per hit and returns true so the hit goes through. Trim drops the trailing
        /// space when there is no method text: damage 2 with visual None and no text becomes "2
        /// None".
        /// </summary>
        public bool Rec(int stacks, ref int damage, LoseScreen.TextInfo method, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType type)
        {
            Add((damage + " " + type + " " + method?.text).Trim());
            return true;
        }
    }

    /// <summary>
    /// Returning false is what DelegateBuffEqualityAndCancel relies on to make Damage report false
    /// and leave health at 10.
    /// </summary>
    static bool Cancel(int stacks, ref int damage, LoseScreen.TextInfo method, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType type) => false;

    /// <summary>
    /// Same signature as Cancel but a different method, so a buff built from it does not merge with
    /// Cancel buffs.
    /// </summary>
    static bool Pass(int stacks, ref int damage, LoseScreen.TextInfo method, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType type) => true;

    /// <summary>
    /// A one-stack buff whose damage callback is the log's Rec, so every later hit on u is appended
    /// in order.
    /// </summary>
    static Log Record(Unit u)
    {
        Log log = new Log();
        u.AddBuff(new DelegateBasedBuff(1, log.Rec, null, null, null, null));
        return log;
    }

    static ActionUnit Foe(float x, float z) => Scene.Spawn("TemplateUnit", Team.Enemy, new Vector3(x, 0, z));

    /// <summary>
    /// Kit.Run(0.01f) runs exactly one 1/60 s frame, since t starts at 0 and is already past 0.01
    /// after one step. Only a one-frame press reaches the unit before both buttons are released.
    /// </summary>
    static void Press(Pad pad, bool primary)
    {
        pad.primary = primary;
        pad.secondary = !primary;
        Kit.Run(0.01f);
        pad.primary = pad.secondary = false;
    }

    static Animator Anim(Unit u) => (Animator)Scene.Get(u.animations, "animator");

    /// <summary>
    /// Blueberry's primary, then her secondary as the combo that summons a potato; returns it as it spawns.
    /// </summary>
    static Potato Summon(out Pad pad)
    {
        Blueberry b = (Blueberry)Scene.Spawn("Blueberry", Team.Player, new Vector3(0, 0, -6));
        pad = Kit.Drive(b);
        // The secondary is pressed on the very next frame, while the primary still runs, so it is
        // taken as the combo rather than a new secondary action.
        Press(pad, true);
        Press(pad, false);
        while (b.potatoSpawnComponent.GetLastSpawnedUnit() == null)
        {
            Kit.Run(0.01f);
        }
        return (Potato)b.potatoSpawnComponent.GetLastSpawnedUnit();
    }

    [Fact]
    public void PotatoEmergesAndLivesFiveSeconds()
    {
        Kit.Fresh();
        Potato p = Summon(out _);
        // The Emerge flag is already set on the frame the potato is returned.
        Assert.True(Anim(p).GetBool("Emerge"));
        // Alive at about 0.08 s and again at about 4.9 s after spawning, then unloaded by about
        // 5.4 s, which brackets the five-second life.
        Kit.Run(0.08f);
        Assert.True(p.LoadedForPlay && !p.dead);
        Kit.Run(4.8f);
        Assert.True(p.LoadedForPlay && !p.dead);
        Kit.Run(0.5f);
        Assert.False(p.LoadedForPlay);
    }

    [Fact]
    public void HitPotatoFliesAtFoesAndDiesOnLanding()
    {
        Kit.Fresh();
        ActionUnit foe = Foe(0, 3);
        Log log = Record(foe);
        Potato p = Summon(out Pad pad);
        // Left alone for a second, the potato does not touch the foe.
        Kit.Run(1f);
        Assert.Empty(log);
        // The primary press sends the potato at the foe. One hit lands: 1 damage, visual None,
        // with the potato's kill text, and the potato is unloaded once it has landed.
        Press(pad, true);
        Kit.Run(1f);
        Assert.Equal(new[] { "1 None fired a potato at you" }, log);
        Assert.Equal(9, Kit.Health(foe));
        Assert.False(p.LoadedForPlay);
    }

    [Fact]
    public void UnitLifeDamageHealDeathAndFall()
    {
        Kit.Fresh();
        ActionUnit u = Foe(0, 0);
        // The bar's fill follows health over 10: 3 damage leaves 7, shown as 0.7.
        Image fill = (Image)Scene.Get(Scene.Get(u, "hpBar"), "fill");
        u.Damage(3, null, null, null, Vector3.zero);
        Assert.Equal(7, Kit.Health(u));
        Assert.Equal(0.7f, fill.fillAmount, 3);
        u.AddInvulnerability(0.5f);
        u.Damage(5, null, null, null, Vector3.zero);
        Assert.Equal(7, Kit.Health(u));
        // 0.6 s outlasts the 0.5 s invulnerability, and the heal from 7 stops at 10.
        Kit.Run(0.6f);
        u.Heal(10);
        Assert.Equal(10, Kit.Health(u));
        u.Damage(10, null, null, null, Vector3.zero);
        Assert.True(u.dead);
        // Death is played on both animator layers. The dead unit stays loaded briefly and is
        // unloaded within about 3 s.
        Assert.Equal("Death", Anim(u).GetCurrentState(0));
        Assert.Equal("Death", Anim(u).GetCurrentState(1));
        Kit.Run(0.05f);
        Assert.True(u.LoadedForPlay);
        Kit.Run(3f);
        Assert.False(u.LoadedForPlay);

        ActionUnit w = Foe(13, 0);
        // Walking along +x from x 13 takes the unit off the arena edge: it ends below y -3, past x
        // 15, and unloaded.
        Kit.Drive(w).moveDirection = Vector3.right;
        Kit.Run(3f);
        Assert.False(w.LoadedForPlay);
        Assert.True(w.transform.position.y < -3 && w.transform.position.x > 15);
    }

    [Fact]
    public void CollisionPushesApartByMassDecaysAndStopsAtWalls()
    {
        Kit.Fresh();
        ActionUnit heavy = Foe(0, 0);
        // The two start 0.5 apart and overlap, so one frame pushes them apart. With mass 3 on the
        // heavy one, the light one moves three times as far.
        Scene.Set(heavy.GetCollisionAgent(), "mass", 3f);
        ActionUnit light = Foe(0.5f, 0);
        Kit.Run(0.01f);
        float dh = -heavy.transform.position.x, dl = light.transform.position.x - 0.5f;
        Assert.True(dh > 0.1f);
        Assert.Equal(3f, dl / dh, 1);

        ActionUnit pushed = Foe(-8, -5), walled = Foe(0, 8);
        // Zero damage with a velocity acts as a pure knockback: 20 along +x and 30 along +z.
        pushed.Damage(0, null, null, null, new Vector3(20, 0, 0));
        walled.Damage(0, null, null, null, new Vector3(0, 0, 30));
        Kit.Run(1f);
        // 20 decaying by 40/s covers 20² / 80 = 5.
        Assert.InRange(pushed.transform.position.x, -3.3f, -2.7f);
        // Left free, 30 would carry the unit 30² / 80 = 11.25 from z 8. It is held between 9.4 and
        // 9.5 instead.
        Assert.InRange(walled.transform.position.z, 9.4f, 9.5f);

        // A pillar and a block placed away from the origin, 1.1 apart: a unit knocked into the
        // pillar's corner slides along the block instead of sinking into it.
        Kit.Fresh();
        // Each box is length long in x and 2 deep in z. The pillar spans z -1 to 1 and the block
        // spans z -4.1 to -2.1, leaving a 1.1 gap.
        foreach ((float z, float length) in new[] { (0f, 2f), (-3.1f, 4f) })
        {
            BoxCollider box = new GameObject("Wall") { layer = 9 }.AddComponent<BoxCollider>();
            box.transform.position = new Vector3(2, 0, z);
            box.size = new Vector3(length, 8, 2);
        }
        ActionUnit cornered = Foe(-0.5f, -1.1f);
        // Mostly +x with a smaller -z part, sending the unit from the gap toward the pillar's
        // corner.
        cornered.Damage(0, null, null, null, new Vector3(55, 0, -15));
        Kit.Run(0.05f);
        Assert.InRange(cornered.transform.position.z, -1.61f, -1.59f);
    }

    [Fact]
    public void PotatoBuffStacksAndPopsOnHit()
    {
        Kit.Fresh();
        ActionUnit b = Scene.Spawn("Blueberry", Team.Player, Vector3.zero);
        PotatoBuff first = new PotatoBuff();
        b.AddBuff(first);
        // Four adds of equal buffs merge into the first instance, which ends with stackCount 3. At
        // 3 stacks, CDR is 0.75 and haste is 1.6.
        for (int i = 0; i < 3; i++)
        {
            b.AddBuff(new PotatoBuff());
        }
        Assert.Same(first, b.GetBuff(new PotatoBuff()));
        Assert.Equal(3, first.stackCount);
        Assert.Equal(0.75f, b.CDR, 3);
        Assert.Equal(1.6f, b.ActionHaste, 3);
        // The hit reports true yet costs no health. It removes the whole buff, so CDR and haste
        // fall back to 0 and 1.
        Assert.True(b.Damage(2, null, null, null, Vector3.zero));
        Assert.Equal(10, Kit.Health(b));
        Assert.False(b.HasBuff(first));
        Assert.Equal(0f, b.CDR, 3);
        Assert.Equal(1f, b.ActionHaste, 3);
    }

    [Fact]
    public void DelegateBuffEqualityAndCancel()
    {
        Kit.Fresh();
        ActionUnit u = Foe(0, 0);
        DelegateBasedBuff a = new DelegateBasedBuff(3, Cancel, null, null, null, null);
        u.AddBuff(a);
        // Same stacks and callback make this equal to a, so it merges and a reaches stackCount 2.
        // The Pass buff stays separate with 1 stack.
        u.AddBuff(new DelegateBasedBuff(3, Cancel, null, null, null, null));
        u.AddBuff(new DelegateBasedBuff(3, Pass, null, null, null, null));
        Assert.Equal(2, a.stackCount);
        Assert.Equal(1, u.GetBuff(new DelegateBasedBuff(3, Pass, null, null, null, null)).stackCount);
        Assert.False(u.Damage(4, null, null, null, Vector3.zero));
        Assert.Equal(10, Kit.Health(u));
    }

    [Fact]
    public void SearchAreasIncludeOverlapAtEdges()
    {
        Kit.Fresh();
        ActionUnit u = Foe(0, 0);
        // Moves u, then searches from the origin facing +z.
        bool Finds(ISearchArea area, float x, float z)
        {
            u.transform.position = new Vector3(x, 0, z);
            return area.FindUnits(Vector3.zero, Vector3.forward).Contains(u);
        }
        // Each pair straddles the edge margin: the circle of radius 2 finds a unit at 2.45 but not
        // at 2.55.
        ISearchArea rect = new RectangularSearchArea(2, 4), circle = new CircularSearchArea(2), sector = new SectorSearchArea(3, Mathf.PI / 2);
        Assert.True(Finds(rect, 1.45f, 2) && !Finds(rect, 1.55f, 2));
        Assert.True(Finds(circle, 0, 2.45f) && !Finds(circle, 0, 2.55f));
        // Points 0.45 and 0.55 outside the sector's right edge, 2 along it (edge at 45°).
        float e = Mathf.Sqrt(2), i = 0.45f / e, o = 0.55f / e;
        Assert.True(Finds(sector, e + i, e - i) && !Finds(sector, e + o, e - o));
    }

    [Fact]
    public void TrackerHitsOncePerActionAndAddedTargetsAnywhere()
    {
        Kit.Fresh();
        ActionUnit c = Scene.Spawn("TemplateUnit", Team.Player, Vector3.zero), near = Foe(0, 1.5f), far = Foe(8, 8);
        TargetTracker t = new TargetTracker();
        // The Start trigger adds the distant foe to the tracker, so the execute hits it even
        // though it lies far outside the radius-1 circle.
        c.PrimaryAction = new Action(c, 0, new ActionStage(ActionStage.Type.Execute, 0.2f,
            new TriggerComponent(TriggerComponent.Type.Start, new DelegateTrigger(() => t.AddTarget(far))),
            new SearchExecuteComponent(c, new ObjectPool<Splat>("CircularAttackSplat", 1), new CircularSearchArea(1), new ActionPlacement(1), new ActionEffect[] { new DamageEffect(0) }, t)));
        Pad pad = Kit.Drive(c);
        Press(pad, true);
        Kit.Run(0.3f);
        Assert.Equal(9, Kit.Health(near));
        Assert.Equal(9, Kit.Health(far));
        // A second press of the action hits both foes once more (9 to 8), so each run of the
        // action hits each target once.
        Press(pad, true);
        Kit.Run(0.3f);
        Assert.Equal(8, Kit.Health(near));
        Assert.Equal(8, Kit.Health(far));
    }

    [Fact]
    public void PearWeakThenStrongHits()
    {
        Kit.Fresh();
        ActionUnit pear = Scene.Spawn("Pear", Team.Player, Vector3.zero), both = Foe(0, 3.4f), strong = Foe(0, 5);
        Log a = Record(both), b = Record(strong);
        Pad pad = Kit.Drive(pear);
        // Held for 0.8 s: the foe at 3.4 takes a 1-damage Squish hit and then a 1-damage None hit.
        // The foe at 5 takes only a 2-damage Squish hit.
        pad.primary = true;
        Kit.Run(0.8f);
        pad.primary = false;
        Kit.Run(0.5f);
        Assert.Equal(new[] { "1 Squish Pear's attack", "1 None Pear's attack" }, a);
        Assert.Equal(new[] { "2 Squish Pear's attack" }, b);
    }
}
