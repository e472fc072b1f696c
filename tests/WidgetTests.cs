/*
 * Checks the on-screen pieces and AI wiring that run alongside the fighters. These cover the AI
 * tracker bars, each AI reaching all six actions, attack splats filling, fading and returning to
 * their pools, camera shake, icon, debug square and action text values, pooled effects, and
 * animator speed parameters. Splat state is read from the shader floats each splat stores in its
 * renderer's property block. Splats are found by type and by the start of the prefab's name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WidgetTests
{
    /// <summary>
    /// Same order as Actions, so an index into that array names the action's field.
    /// </summary>
    static string[] fields = { "PrimaryAction", "SecondaryAction", "PrimaryCombo", "SecondaryCombo", "PrimaryChargedAction", "SecondaryChargedCombo" };

    static Action[] Actions(ActionUnit u)
    {
        return new[] { u.PrimaryAction, u.SecondaryAction, u.PrimaryCombo, u.SecondaryCombo, u.PrimaryChargedAction, u.SecondaryChargedCombo };
    }

    /// <summary>
    /// Reads a float the splat stored on its SpriteRenderer by copying out its property block. A
    /// name never set reads as 0.
    /// </summary>
    static float Block(Splat s, string name)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        s.GetComponent<SpriteRenderer>().GetPropertyBlock(block);
        return block.GetFloat(name);
    }

    static T Shown<T>(string prefab) where T : Splat
    {
        // Single fails the test unless exactly one splat of type T has a name starting with the
        // prefab name.
        return Object.FindObjectsOfType<T>().Single(s => s.name.StartsWith(prefab));
    }

    [Fact]
    public void TrackerShowsOneBarPerStrategyWithLastScores()
    {
        Kit.Fresh();
        ActionUnit apple = Scene.Spawn("Apple", Unit.Team.Player, new Vector3(-3, 0, 0));
        Scene.Spawn("Pear", Unit.Team.Enemy, new Vector3(3, 0, 0));
        Kit.Run(1f / 60f);
        // Apple's AI is an EasedInputSource wrapping a Behavior. Its last scores hold one entry
        // per strategy.
        Behavior behavior = (Behavior)((EasedInputSource)apple.GetAI()).GetBaseInput();
        Strategy[] strategies = behavior.GetStrategies();
        Assert.Equal(strategies.Length, behavior.GetLastScores().Length);

        AITracker tracker = Scene.Tracker();
        tracker.SetTarget(apple);
        Kit.Run(0.5f);
        var bars = (List<AITrackerBar>)Scene.Get(tracker, "bars");
        Assert.Equal(strategies.Length, bars.Count);
        float[] scores = behavior.GetLastScores();
        Assert.Contains(scores, s => s > 0f);
        for (int i = 0; i < bars.Count; i++)
        {
            Assert.Equal(strategies[i].name, ((Text)Scene.Get(bars[i], "titleText")).text);
            // Each bar shows its strategy's name and its last score to two decimals, e.g. 0.5 as
            // "0.50".
            Assert.Equal(scores[i].ToString("F2"), ((Text)Scene.Get(bars[i], "valueText")).text);
        }
    }

    [Fact]
    public void EachAIStartsAllSixActionsWithin60Seconds()
    {
        string[] names = { "Apple", "Blueberry", "Peach", "Pear", "Strawberry" };
        for (int n = 0; n < names.Length; n++)
        {
            Kit.Fresh();
            // Each fighter faces the next name in the list, and Strawberry wraps round to Apple.
            // No Pad is attached, so their AIs drive them.
            ActionUnit[] units = { Scene.Spawn(names[n], Unit.Team.Player, new Vector3(-3, 0, 0)), Scene.Spawn(names[(n + 1) % 5], Unit.Team.Enemy, new Vector3(3, 0, 0)) };
            Action[] own = Actions(units[0]);
            HashSet<string> started = new HashSet<string>();
            // Stops at 60 s of game time or once all six actions have started.
            while (Time.time < 60f && started.Count < 6)
            {
                EngineLoop.RunFrame();
                // IndexOf gives -1 for any action outside the six, which is then ignored.
                int i = System.Array.IndexOf(own, units[0].CurrentAction);
                if (units[0].CurrentAction != null && i >= 0)
                {
                    started.Add(fields[i]);
                }
                foreach (ActionUnit u in units)
                {
                    // Health is reset every frame, and a dead or unloaded unit is reactivated at
                    // its start side, so the fight keeps going for the whole minute.
                    Scene.Set(u, "health", 10);
                    if (!u.LoadedForPlay || u.dead)
                    {
                        u.gameObject.SetActive(true);
                        u.transform.position = new Vector3(u == units[0] ? -3 : 3, 0, 0);
                        u.LoadForPlay();
                    }
                }
            }
            // Except lists the field names that never started, for the failure message.
            Assert.True(started.Count == 6, names[n] + " never started " + string.Join(", ", fields.Except(started)));
        }
    }

    [Fact]
    public void SplatsFillAsStagesRunThenFadeAndRecycle()
    {
        Kit.Fresh();
        ActionUnit pear = Scene.Spawn("Pear", Unit.Team.Player, Vector3.zero);
        Pad pad = Kit.Drive(pear);
        pad.primary = true;
        // Holding primary shows Pear's dark rectangular splat within 0.05 s. Its fill rises by
        // more than 0.3 over the next 0.15 s.
        Kit.Run(0.05f);
        SimpleFilledAttackSplat dark = Shown<SimpleFilledAttackSplat>("RectangularAttackSplatDark");
        float early = Block(dark, "_FillAmount");
        Kit.Run(0.15f);
        Assert.True(Block(dark, "_FillAmount") > early + 0.3f);

        // Held through the Hold stage: the charged sweep shows the radial splat.
        while (pear.CurrentAction != pear.PrimaryChargedAction && Time.time < 2f)
        {
            Kit.Run(1f / 60f);
        }
        Assert.Same(pear.PrimaryChargedAction, pear.CurrentAction);
        RadialAttackSplat radial = Shown<RadialAttackSplat>("RadialAttackSplat180");
        Kit.Run(0.1f);
        float fill = Block(radial, "_FillAmount");
        Kit.Run(0.1f);
        Assert.True(Block(radial, "_FillAmount") > fill + 0.2f);
        Kit.Run(0.15f);
        float arc = Block(radial, "_Arc1");
        Kit.Run(0.05f);
        // Over 0.05 s the radial splat's _Arc1 shrinks by at least 20 but stays at or above 180.
        Assert.InRange(Block(radial, "_Arc1"), 180f, arc - 20f);
        pad.primary = false;
        // After release and a second, the action is over and both splats are inactive, returned to
        // their pools.
        Kit.Run(1f);
        Assert.Null(pear.CurrentAction);
        Assert.False(dark.gameObject.activeSelf || radial.gameObject.activeSelf);
    }

    [Fact]
    public void HiddenChainsShowFromTheExecuteAndHeldSplatsCarryIntoTheCharge()
    {
        // Apple's knockup hides its warning in the channel; its own splat shows from the execute,
        // five phases on, fills, then fades and recycles.
        Kit.Fresh();
        ActionUnit apple = Scene.Spawn("Apple", Unit.Team.Player, Vector3.zero);
        Pad pad = Kit.Drive(apple);
        pad.primary = true;
        SimpleFilledAttackSplat knockup = null;
        // Polls for up to 3 s of game time until the knockup splat shows up.
        while (knockup == null && Time.time < 3f)
        {
            Kit.Run(1f / 60f);
            knockup = Object.FindObjectsOfType<SimpleFilledAttackSplat>().SingleOrDefault(s => s.name.StartsWith("AppleKnockupSplat"));
        }
        Assert.Same(apple.PrimaryChargedAction, apple.CurrentAction);
        Assert.Same(((Sprite[])Scene.Get(knockup, "phaseSprites"))[5], knockup.GetComponent<SpriteRenderer>().sprite);
        float fill = Block(knockup, "_FillAmount");
        Kit.Run(0.05f);
        // The knockup splat's fill grows while it is shown, and the splat is gone a second later.
        Assert.True(Block(knockup, "_FillAmount") > fill);
        Kit.Run(1f);
        Assert.False(knockup.gameObject.activeSelf);

        // Peach's held splat stays whole through her charged attack, which fills it.
        Kit.Fresh();
        ActionUnit peach = Scene.Spawn("Peach", Unit.Team.Player, Vector3.zero);
        pad = Kit.Drive(peach);
        pad.primary = true;
        Kit.Run(0.05f);
        // Found 0.05 s into the hold, before the charged action begins.
        SimpleFilledAttackSplat held = Shown<SimpleFilledAttackSplat>("RectangularAttackSplatFull");
        while (peach.CurrentAction != peach.PrimaryChargedAction && Time.time < 3f)
        {
            Kit.Run(1f / 60f);
        }
        fill = Block(held, "_FillAmount");
        while (peach.CurrentAction == peach.PrimaryChargedAction)
        {
            // Checked every frame of the charged attack: the held splat never fades while the
            // action runs.
            Assert.Equal(1f, held.GetComponent<SpriteRenderer>().color.a);
            Kit.Run(1f / 60f);
        }
        Assert.True(Block(held, "_FillAmount") > fill);
        Kit.Run(1f);
        Assert.False(held.gameObject.activeSelf);
    }

    [Fact]
    public void StrawberryHoldFlashesHerSplatUntilReleased()
    {
        Kit.Fresh();
        ActionUnit strawberry = Scene.Spawn("Strawberry", Unit.Team.Player, Vector3.zero);
        Pad pad = Kit.Drive(strawberry);
        pad.primary = true;
        Kit.Run(0.45f);
        SpriteRenderer sr = Shown<SimpleFilledAttackSplat>("RectangularAttackSplat").GetComponent<SpriteRenderer>();
        List<float> saturation = new List<float>();
        for (int i = 0; i < 40; i++)
        {
            Kit.Run(1f / 60f);
            // Saturation read through ColorHSV. Over 40 frames of holding it swings by more than
            // 0.3.
            saturation.Add(((ColorHSV)sr.color).s);
        }
        Assert.True(saturation.Max() - saturation.Min() > 0.3f);
        pad.primary = false;
        for (int i = 0; i < 10; i++)
        {
            Kit.Run(1f / 60f);
            // Once released, the splat's color has no saturation on each of the next 10 frames.
            Assert.Equal(0f, ((ColorHSV)sr.color).s, 3);
        }
    }

    [Fact]
    public void CameraShakeSpringsBackAndShiftThenXTurnsItOff()
    {
        Kit.Fresh();
        Transform camera = CameraShake.instance.transform;
        // A 5-unit upward kick. The peak offset in the first 60 frames must exceed 0.3. The peak
        // in the last 60 of 600 frames must be under half of that, so the shake dies away.
        CameraShake.instance.AddForce(new Vector3(0, 5, 0));
        float first = 0, late = 0;
        for (int i = 0; i < 600; i++)
        {
            Kit.Run(1f / 60f);
            float d = camera.localPosition.magnitude;
            first = i < 60 ? Mathf.Max(first, d) : first;
            late = i >= 540 ? Mathf.Max(late, d) : late;
        }
        Assert.True(first > 0.3f);
        Assert.True(late < first * 0.5f);

        // Shift is held a frame before X is pressed. After that, a new force leaves the camera
        // where it is for 0.5 s.
        Input.SetKey(KeyCode.LeftShift, true);
        Kit.Run(1f / 60f);
        Input.SetKey(KeyCode.X, true);
        Kit.Run(1f / 60f);
        Vector3 at = camera.localPosition;
        CameraShake.instance.AddForce(new Vector3(0, 5, 0));
        Kit.Run(0.5f);
        Assert.Equal(at, camera.localPosition);
    }

    [Fact]
    public void IconSquareAndActionTextShowTheirValues()
    {
        Kit.Fresh();
        AbilityIcon icon = Scene.Icon();
        icon.UpdateFill(0.4f);
        // UpdateFill writes straight to the cooldown image's fill.
        Assert.Equal(0.4f, ((Image)Scene.Get(icon, "cooldown")).fillAmount, 4);

        Image image = (Image)Scene.Get(Scene.Square("hit"), "image");
        // Squares are looked up by key. True shows green and false shows red, while an unknown key
        // changes nothing.
        DebugSquare.UpdateValue("hit", true);
        Assert.Equal(Color.green, image.color);
        DebugSquare.UpdateValue("unknown", false);
        Assert.Equal(Color.green, image.color);
        DebugSquare.UpdateValue("hit", false);
        Assert.Equal(Color.red, image.color);
        Object.Destroy(image.gameObject);
        // The test fails if updating the square after its image is destroyed throws.
        DebugSquare.UpdateValue("hit", true);

        ActionUnit apple = Scene.Spawn("Apple", Unit.Team.Player, Vector3.zero);
        ActionText text = apple.GetComponent<ActionText>();
        Action[] actions = Actions(apple);
        for (int i = 0; i < 6; i++)
        {
            // "PrimaryAction" becomes "primaryAction" and then "primaryActionString", the
            // ActionText field holding that action's kill text.
            string kind = char.ToLower(fields[i][0]) + fields[i].Substring(1);
            Assert.Equal(Scene.Get(text, kind + "String"), actions[i].killMethodInfo.text);
        }
        // Caster text and color, then method text and color, are set in argument order.
        text.SetDeathInfo("Pear", "Pear's attack", Color.green, Color.red);
        Assert.Equal(("Pear", Color.green), (text.causeOfDeathCasterInfo.text, text.causeOfDeathCasterInfo.color));
        Assert.Equal(("Pear's attack", Color.red), (text.causeOfDeathMethodInfo.text, text.causeOfDeathMethodInfo.color));
    }

    [Fact]
    public void AnimatedEffectRecyclesAfterItsAnimation()
    {
        Kit.Fresh();
        AnimatedEffect effect = new ObjectPool<AnimatedEffect>("PearSecondaryMissileImpact", 1).Give();
        // The pooled effect is still active at 0.9 s and inactive by 1.1 s, so it recycles itself
        // between the two.
        Kit.Run(0.9f);
        Assert.True(effect.gameObject.activeSelf);
        Kit.Run(0.2f);
        Assert.False(effect.gameObject.activeSelf);
    }

    [Fact]
    public void TemplateUnitLoadsAndStands()
    {
        Kit.Fresh();
        Vector3 at = new Vector3(2, 0, 1);
        ActionUnit template = Scene.Spawn("TemplateUnit", Unit.Team.Player, at);
        Kit.Run(1f);
        Assert.True(template.LoadedForPlay && !template.dead);
        // Left to itself for a second, the template unit stays within 0.01 of where it spawned,
        // alive and idle.
        Assert.True((template.transform.position - at).magnitude < 0.01f);
        Assert.Null(template.CurrentAction);
    }

    [Fact]
    public void BlueberryKickSpeedUsesTheKickTime()
    {
        Kit.Fresh();
        ActionUnit blueberry = Scene.Spawn("Blueberry", Unit.Team.Player, Vector3.zero);
        Animator animator = (Animator)Scene.Get(blueberry.animations, "animator");
        // 1 / 0.25 = 4: both the body and legs kick speeds are the reciprocal of a 0.25 s kick.
        Assert.Equal(1f / 0.25f, animator.GetFloat("KickSpeed"), 3);
        Assert.Equal(1f / 0.25f, animator.GetFloat("KickSpeedLegs"), 3);
    }
}
