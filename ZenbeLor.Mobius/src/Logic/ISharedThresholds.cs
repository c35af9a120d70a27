namespace ZenbeLor.Mobius.Logic
{
   public delegate void UpdateThresholdFunction(); // Designed for Spike Display of the effects of threshold changes
 
   /// <summary>
   /// Interface for spike detection threshold setting.
   /// </summary>
   public interface ISharedThresholds
   {
      void SetPosThreshold_mV(int channel, double val);
      void SetAllPosThresholds_mV(double val);
      void SetAllPosThresholds_mV(double[] vals);
      
      void SetNegThreshold_mV(int channel, double val);
      void SetAllNegThresholds_mV(double val);
      void SetAllNegThresholds_mV(double[] vals);

      double GetPosThreshold_mV(int channel);
      double GetNegThreshold_mV(int channel);

      void RegisterUpdateThresholdsCallback(UpdateThresholdFunction method);
   }
}
