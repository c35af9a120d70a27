// Plain stand-in for the amplifier's native driver (the calls that 002's API wrapper makes), written from the wrapper.
// It keeps what it is set (gain, filters, stimulus segments, hold levels, steering, digital out) and, between
// tecella_acquire_start and tecella_acquire_stop, calls back at the sampling rate with two [32, n] blocks
// (channels 0-31 and 32-63): each stimulator's segments looped back on the channels it is steered to, zero elsewhere.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AmadeusAmplifier
{
    /// <summary>Driver callback: one block of channels 0-31 and one of channels 32-63, each [32, n], in volts.</summary>
    public delegate void AcquireCallback(double[,] block1, double[,] block2);

    public static class NativeApi
    {
        public const int AllChannels = 32768;
        public const int NumChannels = 64;
        public const int NumStimulators = 2;
        public const double SamplingFreq_Hz = 20000.0;
        public const double FullScale_V = 5.0;   // input range = full scale / gain

        public const int TECELLA_OK = 0;
        public const int TECELLA_ERR_NOT_OPEN = 1;
        public const int TECELLA_ERR_ARGUMENT = 2;

        /// <summary>Result of the last wrapped call.</summary>
        public static int Error;
        /// <summary>Handle of the open device; 0 while closed.</summary>
        public static int ampDevice;

        class Stimulus
        {
            public double[] durations_ms = { 1.0 };
            public double[] amplitudes = { 0.0 };
            public int count = 1;       // deltas * reps plays of the segments
            public double hold;
            public readonly List<int> targets = new List<int>();
        }

        static readonly object sync = new object();
        static readonly Stimulus[] stimuli = { new Stimulus(), new Stimulus() };
        static int gain = 100, source, digitalOut;
        static double highCut_Hz, lowCut_Hz;
        static AcquireCallback callback;
        static int samplesPerCallback = 10000;
        static Thread acquireThread;
        static ManualResetEvent stopEvent;

        /// <summary>
        /// The config path is ignored and initialization always succeeds with handle 1. Every call
        /// that checks the handle accepts only that value.
        /// </summary>
        public static int tecella_initialize(string configPath, out int device)
        {
            device = 1;
            return TECELLA_OK;
        }

        public static int tecella_finalize(int device, string configPath)
        {
            tecella_acquire_stop(device);
            return TECELLA_OK;
        }

        public static int tecella_get_hw_props(int device, out string name)
        {
            name = device == 1 ? "Amadeus" : "";
            return device == 1 ? TECELLA_OK : TECELLA_ERR_NOT_OPEN;
        }

        /// <summary>
        /// The channel argument here and in the other chan_set calls is ignored. The stub keeps one
        /// source, gain and pair of cutoffs for all channels, whereas the driver sets the channel
        /// it is given. Source, cutoffs and digital out are stored but never shape the delivered
        /// data.
        /// </summary>
        public static int tecella_chan_set_source(int device, int channel, int source)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            lock (sync) NativeApi.source = source;
            return TECELLA_OK;
        }

        public static int tecella_chan_set_gain(int device, int channel, int gain)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            if (gain <= 0) return TECELLA_ERR_ARGUMENT;
            lock (sync) NativeApi.gain = gain;
            return TECELLA_OK;
        }

        public static int tecella_chan_set_highcut(int device, int channel, double hz)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            lock (sync) highCut_Hz = hz;
            return TECELLA_OK;
        }

        public static int tecella_chan_set_lowcut(int device, int channel, double hz)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            lock (sync) lowCut_Hz = hz;
            return TECELLA_OK;
        }

        public static int tecella_chan_get_range(int device, int channel, out double range_V)
        {
            lock (sync) range_V = FullScale_V / gain;
            return device == 1 ? TECELLA_OK : TECELLA_ERR_NOT_OPEN;
        }

        /// <summary>Gain-change compensation (calibration); nothing to measure here.</summary>
        public static int tecella_auto_comp_gain_change(int device)
        {
            return device == 1 ? TECELLA_OK : TECELLA_ERR_NOT_OPEN;
        }

        public static int tecella_set_digital_out(int device, int value)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            lock (sync) digitalOut = value;
            return TECELLA_OK;
        }

        /// <summary>Segments (durations in ms, amplitudes) played deltas * reps times from the start of an acquisition.</summary>
        public static int tecella_stimulus_set(int device, int stimulus, int nSegments, double[] durations_ms, double[] amplitudes, int deltas, int reps)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            if (stimulus < 0 || stimulus >= NumStimulators || nSegments < 1 || durations_ms.Length < nSegments || amplitudes.Length < nSegments)
                return TECELLA_ERR_ARGUMENT;
            lock (sync)
            {
                Stimulus s = stimuli[stimulus];
                s.durations_ms = (double[])durations_ms.Clone();
                s.amplitudes = (double[])amplitudes.Clone();
                Array.Resize(ref s.durations_ms, nSegments);
                Array.Resize(ref s.amplitudes, nSegments);
                s.count = deltas * reps;
            }
            return TECELLA_OK;
        }

        public static int tecella_stimulus_set_hold(int device, double hold, int stimulus)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            if (stimulus < 0 || stimulus >= NumStimulators) return TECELLA_ERR_ARGUMENT;
            lock (sync) stimuli[stimulus].hold = hold;
            return TECELLA_OK;
        }

        /// <summary>on: the stimulator also drives this channel; off: it drives no channel.</summary>
        public static int tecella_stimulus_steer(int device, int stimulus, int channel, bool on)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            if (stimulus < 0 || stimulus >= NumStimulators || channel < 0 || channel >= NumChannels) return TECELLA_ERR_ARGUMENT;
            lock (sync)
            {
                List<int> targets = stimuli[stimulus].targets;
                if (!on) targets.Clear();
                else if (!targets.Contains(channel)) targets.Add(channel);
            }
            return TECELLA_OK;
        }

        public static int tecella_acquire_enable_callback(int device, AcquireCallback cb, int samplesPerCallback)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            if (samplesPerCallback < 1) return TECELLA_ERR_ARGUMENT;
            lock (sync)
            {
                callback = cb;
                NativeApi.samplesPerCallback = samplesPerCallback;
            }
            return TECELLA_OK;
        }

        public static int tecella_acquire_start(int device)
        {
            if (device != 1) return TECELLA_ERR_NOT_OPEN;
            tecella_acquire_stop(device);
            stopEvent = new ManualResetEvent(false);
            acquireThread = new Thread(AcquireLoop) { IsBackground = true, Name = "amplifier acquisition" };
            acquireThread.Start(stopEvent);
            return TECELLA_OK;
        }

        public static int tecella_acquire_stop(int device)
        {
            Thread t = acquireThread;
            if (t != null)
            {
                stopEvent.Set();
                if (t != Thread.CurrentThread) t.Join();
                acquireThread = null;
            }
            return TECELLA_OK;
        }

        public static string tecella_error_message(int error)
        {
            switch (error)
            {
                case TECELLA_OK: return "no error\n";
                case TECELLA_ERR_NOT_OPEN: return "amplifier is not open\n";
                case TECELLA_ERR_ARGUMENT: return "invalid argument\n";
                default: return "amplifier error " + error + "\n";
            }
        }

        public static void wprintf(string text)
        {
            Console.Write(text);
        }

        public static void _flushall()
        {
            Console.Out.Flush();
        }

        // Delivers block k at (k + 1) * n / fs seconds after the start, until stopped.
        static void AcquireLoop(object stop)
        {
            ManualResetEvent stopped = (ManualResetEvent)stop;
            DateTime start = DateTime.UtcNow;
            long sample = 0;
            while (true)
            {
                int n;
                lock (sync) n = samplesPerCallback;
                TimeSpan due = TimeSpan.FromSeconds((sample + n) / SamplingFreq_Hz) - (DateTime.UtcNow - start);
                if (stopped.WaitOne(due > TimeSpan.Zero ? due : TimeSpan.Zero)) return;

                // The blocks carry only each stimulator's hold level plus its current segment
                // amplitude, summed per steered channel and clipped to ±(5 V / gain). They contain
                // no recorded signal or noise, unlike an amplifier reading its inputs.
                double[,] block1 = new double[NumChannels / 2, n];
                double[,] block2 = new double[NumChannels / 2, n];
                AcquireCallback cb;
                lock (sync)
                {
                    cb = callback;
                    double range_V = FullScale_V / gain;
                    foreach (Stimulus s in stimuli)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            double v = s.hold + StimulusAt(s, sample + i);
                            foreach (int ch in s.targets)
                            {
                                double[,] block = ch < NumChannels / 2 ? block1 : block2;
                                int row = ch % (NumChannels / 2);
                                block[row, i] = Math.Max(-range_V, Math.Min(range_V, block[row, i] + v));
                            }
                        }
                    }
                }
                sample += n;
                if (cb != null) cb(block1, block2);
            }
        }

        // Amplitude of the segment playing at this sample, 0 once the plays are over.
        static double StimulusAt(Stimulus s, long sample)
        {
            long pattern = 0;
            foreach (double d in s.durations_ms) pattern += (long)Math.Round(d * SamplingFreq_Hz / 1000.0);
            if (pattern <= 0 || sample >= pattern * s.count) return 0.0;
            long t = sample % pattern;
            for (int k = 0; k < s.durations_ms.Length; k++)
            {
                t -= (long)Math.Round(s.durations_ms[k] * SamplingFreq_Hz / 1000.0);
                if (t < 0) return s.amplitudes[k];
            }
            return 0.0;
        }
    }
}
