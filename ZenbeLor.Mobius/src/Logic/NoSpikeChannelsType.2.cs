using ZenbeLor.Mobius.AcquireMed64Data;

namespace ZenbeLor.Mobius.Logic
{
   /// <summary>
   /// Structure that holds relevant records about periods of time during which spike detection is
   /// not possible.
   /// </summary>
   internal struct NoSpikeChannelsType
   {
      public double time_ms;
      public bool[] noSpikeChannels;
      public TypeMed64Data medBlock;
   }
}
