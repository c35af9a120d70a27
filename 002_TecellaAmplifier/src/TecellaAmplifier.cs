/*
 * Wraps native amplifier calls in static methods that store each result in NativeApi.Error and,
 * when it is nonzero, print the device's error message and flush output, then carry on instead of
 * throwing. Every call targets the shared NativeApi.ampDevice, which must already be open.
 */
namespace TecellaAmplifier
{
    public class API
    {
        public static double[,] myMatrix1; //holds information from current lcamp recording
        public static double[,] myMatrix2; //holds information from initial baseline lcamp recording

        /// <summary>
        /// Set only by AssignCallback, so it is null until then, and a later call replaces the
        /// earlier one.
        /// </summary>
        static public FuncPass2Matrix ExportDataDelegate;

        public static void TecellaDebug()
        {

        }

        public static void AssignCallback(FuncPass2Matrix ip)
        {
            ExportDataDelegate = ip;
        }

        /// <summary>
        /// The source value is passed through unchanged; if setting it fails, the error is reported
        /// and the hold levels are still set.
        /// </summary>
        public static unsafe void SetStimulationSourceAndHolding(int source)
        {
            NativeApi.Error = NativeApi.tecella_chan_set_source(NativeApi.ampDevice, 32768, source);
            if (NativeApi.Error != 0)
            {
                NativeApi.wprintf(NativeApi.tecella_error_message(NativeApi.Error));
                NativeApi._flushall();
            }

            // Set default holding level for individual stimulator to 0 mV 
            NativeApi.tecella_stimulus_set_hold(NativeApi.ampDevice, 0.0, 0);
            NativeApi.tecella_stimulus_set_hold(NativeApi.ampDevice, 0.0, 1);
        }

        public static unsafe void TurnStimulatorsOff()
        {
            // All stimulations turn off.
            NativeApi.Error = NativeApi.tecella_stimulus_steer(NativeApi.ampDevice, 0, 0, false);
            if (NativeApi.Error != 0)
            {
                NativeApi.wprintf(NativeApi.tecella_error_message(NativeApi.Error));
                NativeApi._flushall();
            }

            // Steers stimulator 1 the same way as stimulator 0 and overwrites the earlier Error
            // value.
            NativeApi.Error = NativeApi.tecella_stimulus_steer(NativeApi.ampDevice, 1, 0, false);
            if (NativeApi.Error != 0)
            {
                NativeApi.wprintf(NativeApi.tecella_error_message(NativeApi.Error));
                NativeApi._flushall();
            }
        }
    }

    public delegate void FuncPassArray(double[] m);
    public delegate void FuncPassMatrix(double[,] m);
    public delegate void FuncPass2Matrix(double[,] m1, double[,] m2);

}
