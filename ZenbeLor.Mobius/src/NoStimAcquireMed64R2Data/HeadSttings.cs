namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
    /// <summary>
    /// Head-stage settings handed to the amplifier.
    /// </summary>
    public static class HeadSttings
    {
        /// <summary>
        /// Stimulus source given to API.SetStimulationSourceAndHolding: external (PC-BNC) input,
        /// or local loop-back of the amplifier's own stimulators (the values the stimulating
        /// acquisition nodes pass for LoopBack off and on).
        /// </summary>
        public enum StimulationSource { external = 0, local = 1 }
    }
}
