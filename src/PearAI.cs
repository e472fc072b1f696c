using Move = ActionStrategy.Move;

namespace AI
{
    /// <summary>
    /// Pear swings and sweeps up close, jumps in from mid range, and throws her missile (eating it
    /// back for health) from farther out.
    /// </summary>
    public static class PearAI
    {
        public enum Type { Default }

        public static InputSource CreateAI(Pear unit, int type)
        {
            float back = Pear.secondaryMoveDistance;
            // The missile flies 8 units; both sweeps reach the sweep radius.
            float throwRange = 8f;
            float sweep = Pear.sweepRadius;
            System.Func<Behavior, float> flight = b => b.distance / Pear.secondaryMissileSpeed;
            return new EasedInputSource(new Behavior(unit,
                new Evade(),
                new ActionStrategy("Swing", Move.Tap, 0f, Pear.primaryTravelDistance + 2f) { hold = Pear.primaryChannelTime, travel = Pear.primaryTravelDistance },
                new ActionStrategy("Sweep", Move.Charge, 0f, sweep),
                new ActionStrategy("Missile", Move.Secondary, back, throwRange) { travel = -back, lead = flight },
                new ActionStrategy("Eat", Move.PrimaryCombo, back, throwRange) { travel = -back - Pear.primaryComboMoveDistance, lead = flight },
                new ActionStrategy("Jump", Move.SecondaryCombo, Pear.secondaryComboOffsetDist - Pear.secondaryComboRadius, Pear.secondaryComboOffsetDist + Pear.secondaryComboRadius) { travel = Pear.secondaryComboJumpDistance },
                new ActionStrategy("Reverse sweep", Move.ChargedCombo, 0f, sweep) { reverse = true }));
        }
    }
}
