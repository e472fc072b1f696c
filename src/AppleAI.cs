using Move = ActionStrategy.Move;

/// <summary>
/// Apple closes in: slash and stab up close, knockup and windmill after the charged dash, roll out
/// of danger, roll and slam from farther out.
/// </summary>
public static class AppleAI
{
    public enum Type { Default }

    public static InputSource CreateAI(Apple unit, int type)
    {
        float lunge = Apple.primaryTravelDistance;
        float roll = Apple.secondaryTravelDistance;
        // The charged dash (25 per second for 0.2 s) covers about a roll.
        return new EasedInputSource(new Behavior(unit,
            new Evade(),
            new ActionStrategy("Slash", Move.Tap, 0f, lunge + 2f) { hold = Apple.primaryChannelTime, travel = lunge },
            new ActionStrategy("Knockup", Move.Charge, lunge, roll) { travel = roll },
            new ActionStrategy("Roll", Move.Secondary, 0f, roll) { travel = roll, when = b => b.Danger(Apple.secondaryMoveTime) },
            new ActionStrategy("Slam", Move.PrimaryCombo, roll - 1f, roll + 2f) { travel = roll, lead = b => Apple.secondaryMoveTime + Apple.primaryComboAttackTime },
            new ActionStrategy("Stab", Move.SecondaryCombo, 0f, lunge + 3f) { hold = Apple.primaryChannelTime, travel = lunge },
            new ActionStrategy("Windmill", Move.ChargedCombo, lunge, roll) { travel = roll }));
    }
}
