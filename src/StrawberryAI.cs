using Move = ActionStrategy.Move;

/// <summary>
/// Strawberry shoots carrots from range, grapples in from farther (leaping on after a hit), and
/// dashes at an enemy that came close.
/// </summary>
public static class StrawberryAI
{
    public enum Type { Default }

    public static InputSource CreateAI(Strawberry unit, int type)
    {
        float grapple = Strawberry.secondaryRange;
        return new EasedInputSource(new Behavior(unit,
            new Evade(),
            new ActionStrategy("Carrot", Move.Tap, 0f, Strawberry.AIPrimaryRange) { hold = Strawberry.primaryChannelTime },
            new ActionStrategy("Charged carrot", Move.Charge, Strawberry.primaryRange, Strawberry.AIPrimaryChargedRange),
            new ActionStrategy("Grapple", Move.Secondary, Strawberry.primaryChargedRange, grapple),
            new ActionStrategy("Leap", Move.PrimaryCombo, Strawberry.primaryComboDistance, grapple) { travel = Strawberry.primaryComboDistance, past = true },
            // After a hit the dash hops back more than its own length, often pushed on.
            new ActionStrategy("Dash", Move.SecondaryCombo, 0f, Strawberry.secondaryComboAttackLength) { travel = -1.5f * Strawberry.secondaryComboAttackLength },
            new ActionStrategy("Volley", Move.ChargedCombo, 0f, Strawberry.AIPrimaryChargedRange)));
    }
}
