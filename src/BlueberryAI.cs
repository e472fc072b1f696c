using Move = ActionStrategy.Move;

/// <summary>
/// Blueberry lunges and summons potatoes up close, flips and kicks or teleports from mid range,
/// meditates from afar, and from afar also summons a potato and lunges it at the enemy.
/// </summary>
public static class BlueberryAI
{
    public enum Type { Default }

    public static InputSource CreateAI(Blueberry unit, int type)
    {
        float near = Blueberry.AIPrimaryRange;
        float mid = Blueberry.AIPrimaryComboRange;
        float lunge = Blueberry.primaryTravelDistance;
        return new EasedInputSource(new Behavior(unit,
            new Evade(),
            new ActionStrategy("Lunge", Move.Tap, 0f, near) { travel = lunge },
            new ActionStrategy("Flip", Move.Charge, near, mid) { travel = mid },
            new ActionStrategy("Meditate", Move.Secondary, mid, 20f) { when = b => !b.Danger(0f) },
            new ActionStrategy("Teleport", Move.PrimaryCombo, near, mid) { travel = mid - near + lunge },
            new ActionStrategy("Potato", Move.SecondaryCombo, 0f, Blueberry.AISecondaryComboRange) { travel = lunge, lead = b => Blueberry.secondaryComboTime },
            // A hit potato flies its launch distance from where it was summoned.
            new ActionStrategy("Ranged potato", Move.SecondaryCombo, mid, 20f) { travel = lunge, when = b => b.distance < unit.AIRangedPotatoMoveDist() + Potato.launchDistance },
            new ActionStrategy("Shoot potato", Move.Tap, 0f, Blueberry.secondaryComboOffsetDist + lunge) { travel = lunge, wantsPotato = true, when = b => b.potato != null },
            new ActionStrategy("Kick", Move.ChargedCombo, near, mid) { travel = mid, reverse = true }));
    }
}
