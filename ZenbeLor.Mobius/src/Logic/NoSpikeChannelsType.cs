namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Holds the channels without spikes for a given time and data block.
    /// </summary>
    internal struct NoSpikeChannelsType
    {
        /// <summary>
        /// The time in milliseconds.
        /// </summary>
        public double time_ms;

        /// <summary>
        /// The flags of the channels without spikes.
        /// </summary>
        public bool[] noSpikeChannels;

        /// <summary>
        /// The data block.
        /// </summary>
        public TypeMed64Data medBlock;
    }
}
