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
            float lead = Peach.AIPrimaryComboLeadTime;
            // The skewer's missile flies 3 past the asparagus. The shove reaches from its length to
            // twice that. A hit ends it at once, so the counter (kept for a coming hit) shoves away
            // from the enemy; its slam lands behind.
            return new EasedInputSource(new Behavior(unit,
                new Evade(),
                new ActionStrategy("Poke", Move.Tap, 0f, reach) { hold = Peach.primaryChannelTime, travel = Peach.primaryMoveDistance },
                new ActionStrategy("Lunge", Move.Charge, reach, Peach.AIPrimaryChargedRange) { travel = lunge },
                new ActionStrategy("Shove", Move.Secondary, shove, 2f * shove) { travel = shove, when = b => !b.Danger(lead) },
                new ActionStrategy("Counter", Move.PrimaryCombo, 0f, shove) { travel = shove, away = true, when = b => b.Danger(lead) },
                new ActionStrategy("Skewer", Move.SecondaryCombo, reach, Peach.secondaryComboLength) { travel = Peach.primaryMoveDistance },
                new ActionStrategy("Sweep", Move.ChargedCombo, 0f, Peach.primaryLength) { travel = lunge }));
        }
    }
}
