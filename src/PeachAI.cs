using Move = ActionStrategy.Move;

namespace AI
{
    /// <summary>
    /// Peach pokes and sweeps within her asparagus' length, lunges and skewers beyond it, shoves up
    /// close and counters an enemy action about to land.
    /// </summary>
    public static class PeachAI
    {
        public enum Type { Default }

        public static InputSource CreateAI(Peach unit, int type)
        {
            float reach = Peach.AIPrimaryRange;
            float lunge = Peach.AIPrimaryChargedRange - reach;
            float shove = Peach.AISecondaryRange;
            // The skewer's missile flies 3 past the asparagus. The shove hits from its length on
            // and then ends at once, so the counter comes from closer, where the shove runs on.
            return new EasedInputSource(new Behavior(unit,
                new Evade(),
                new ActionStrategy("Poke", Move.Tap, 0f, reach) { hold = Peach.primaryChannelTime, travel = Peach.primaryMoveDistance },
                new ActionStrategy("Lunge", Move.Charge, reach, Peach.AIPrimaryChargedRange) { travel = lunge },
                new ActionStrategy("Shove", Move.Secondary, 0f, shove) { travel = shove },
                new ActionStrategy("Counter", Move.PrimaryCombo, 0f, shove / 2f) { travel = shove, when = b => b.Danger(Peach.AIPrimaryComboLeadTime) },
                new ActionStrategy("Skewer", Move.SecondaryCombo, reach, Peach.primaryLength + 3f) { travel = Peach.primaryMoveDistance },
                new ActionStrategy("Sweep", Move.ChargedCombo, 0f, Peach.primaryLength) { travel = lunge }));
        }
    }
}
