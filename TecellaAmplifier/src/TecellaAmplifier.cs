/*
 * Wraps native amplifier calls in static methods that store each result in NativeApi.Error and,
 * when it is nonzero, print the device's error message and flush output, then carry on instead of
 * throwing. Every call targets the shared NativeApi.ampDevice, which must already be open.
 */
namespace AmadeusAmplifier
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

        public static void AssignCallback(FuncPass2Matrix callback)
        {
            ExportDataDelegate = callback;
        }

        /// <summary>
        /// The source value is passed through unchanged; if setting it fails, the error is reported
        /// and the hold levels are still set.
        /// </summary>
        public static unsafe void SetStimulationSourceAndHolding(int source)
        {
            NativeApi.Error = NativeApi.tecella_chan_set_source(NativeApi.ampDevice, NativeApi.AllChannels, source);
            if (NativeApi.Error != 0)
            {
                NativeApi.wprintf(NativeApi.tecella_error_message(NativeApi.Error));
                NativeApi._flushall();
            }

            // Set default holding level for individual stimulator to 0 mV 
            NativeApi.tecella_stimulus_set_hold(NativeApi.ampDevice, 0.0, 0);
            NativeApi.tecella_stimulus_set_hold(NativeApi.ampDevice, 0.0, 1);
        }

        const int SamplesPerCallback = 10000; // one 500 ms block at 20 kHz, the block the acquisition nodes expect
        static AcquireCallback driverCallback = AcquireCallbackHandler; // kept alive while the driver holds it

        /// <summary>
        /// Stores the result in NativeApi.Error and, when it is nonzero, prints the device's error
        /// message and flushes output. Returns true on success.
        /// </summary>
        static bool Report(int error)
        {
            NativeApi.Error = error;
            if (NativeApi.Error != 0)
            {
                NativeApi.wprintf(NativeApi.tecella_error_message(NativeApi.Error));
                NativeApi._flushall();
            }
            return NativeApi.Error == 0;
        }

        /// <summary>Hands the driver's two 32-channel blocks (channels 0-31, 32-63) to ExportDataDelegate.</summary>
        static void AcquireCallbackHandler(double[,] m1, double[,] m2)
        {
            FuncPass2Matrix export = ExportDataDelegate;
            if (export != null)
            {
                export(m1, m2);
            }
        }

        public static bool TecellaInitialize()
        {
            return TecellaInitializeUsingFile(null);
        }

        public static void TecellaFinalize()
        {
            TecellaFinalizeUsingFile(null);
        }

        /// <summary>Opens the amplifier with the settings stored under path (none when null).</summary>
        public static bool TecellaInitializeUsingFile(string path = null)
        {
            return Report(NativeApi.tecella_initialize(path, out NativeApi.ampDevice));
        }

        /// <summary>Stores the amplifier's settings under path (none when null) and closes it.</summary>
        public static bool TecellaFinalizeUsingFile(string path = null)
        {
            bool ok = Report(NativeApi.tecella_finalize(NativeApi.ampDevice, path));
            NativeApi.ampDevice = 0;
            return ok;
        }

        /// <summary>The amplifier's type name, e.g. "Amadeus".</summary>
        public static string TecellaAmpFeatures()
        {
            string name;
            Report(NativeApi.tecella_get_hw_props(NativeApi.ampDevice, out name));
            return name;
        }

        public static void AcquireWithCallbackSetup()
        {
            Report(NativeApi.tecella_acquire_enable_callback(NativeApi.ampDevice, driverCallback, SamplesPerCallback));
        }

        public static void TecellaGainChangeCompensations()
        {
            Report(NativeApi.tecella_auto_comp_gain_change(NativeApi.ampDevice));
        }

        public static void SetHighCutFilter(double hz)
        {
            Report(NativeApi.tecella_chan_set_highcut(NativeApi.ampDevice, NativeApi.AllChannels, hz));
        }

        public static void SetLowCutFilter(double hz)
        {
            Report(NativeApi.tecella_chan_set_lowcut(NativeApi.ampDevice, NativeApi.AllChannels, hz));
        }

        public static void SetGain(int gain)
        {
            Report(NativeApi.tecella_chan_set_gain(NativeApi.ampDevice, NativeApi.AllChannels, gain));
        }

        /// <summary>Input range at the present gain, in volts.</summary>
        public static double GetMaxInputVoltageRange()
        {
            double range_V;
            Report(NativeApi.tecella_chan_get_range(NativeApi.ampDevice, NativeApi.AllChannels, out range_V));
            return range_V;
        }

        public static void SetStimulus(int stimulator, int deltas, int reps, int nSegments, double[] durations_ms, double[] amplitudes, int targetChannel)
        {
            SetStimulus(stimulator, deltas, reps, nSegments, durations_ms, amplitudes, new int[] { targetChannel });
        }

        /// <summary>
        /// Loads the segments into the stimulator (played deltas * reps times) and steers it to the
        /// target channels only.
        /// </summary>
        public static void SetStimulus(int stimulator, int deltas, int reps, int nSegments, double[] durations_ms, double[] amplitudes, int[] targetChannels)
        {
            Report(NativeApi.tecella_stimulus_set(NativeApi.ampDevice, stimulator, nSegments, durations_ms, amplitudes, deltas, reps));
            Report(NativeApi.tecella_stimulus_steer(NativeApi.ampDevice, stimulator, 0, false));
            foreach (int channel in targetChannels)
            {
                Report(NativeApi.tecella_stimulus_steer(NativeApi.ampDevice, stimulator, channel, true));
            }
        }

        /// <summary>
        /// Gives each stimulator one silent segment and steers it off; steering off releases all of
        /// its channels, so numChannels needs no loop.
        /// </summary>
        public static void ClearStimuli(int numChannels, int numStimulators)
        {
            for (int stimulator = 0; stimulator < numStimulators; stimulator++)
            {
                Report(NativeApi.tecella_stimulus_set(NativeApi.ampDevice, stimulator, 1, new double[] { 1.0 }, new double[] { 0.0 }, 1, 1));
                TurnStimulatorOff(stimulator);
            }
        }

        public static void TurnStimulatorOff(int stimulator)
        {
            Report(NativeApi.tecella_stimulus_steer(NativeApi.ampDevice, stimulator, 0, false));
        }

        public static void SetDigitalOut(int value)
        {
            Report(NativeApi.tecella_set_digital_out(NativeApi.ampDevice, value));
        }

        public static void StartAcquisition()
        {
            Report(NativeApi.tecella_acquire_start(NativeApi.ampDevice));
        }

        public static void StopAcquisition()
        {
            Report(NativeApi.tecella_acquire_stop(NativeApi.ampDevice));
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
