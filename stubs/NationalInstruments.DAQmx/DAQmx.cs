// Stands in for NationalInstruments.DAQmx (the NI-DAQmx driver and its PCI-6071E cards): a plain stand-in for
// the device. Analog inputs aiK read back what was last written to analog output aoK of the same board
// (ao0 -> ai0, ao1 -> ai1) and zero elsewhere; reads are paced at the configured sample clock.
using System;
using System.Collections.Generic;
using System.Threading;

namespace NationalInstruments.DAQmx
{
    public enum TaskAction { Verify }
    public enum SampleClockActiveEdge { Rising, Falling }
    public enum SampleQuantityMode { ContinuousSamples, FiniteSamples }
    public enum AITerminalConfiguration { Differential, Rse }
    public enum AIVoltageUnits { Volts }
    public enum AOVoltageUnits { Volts }
    public enum DigitalEdgeStartTriggerEdge { Rising }
    public enum ChannelLineGrouping { OneChannelForAllLines }

    public class DaqException : Exception
    {
        public DaqException(string message, int error) : base(message) { Error = error; }
        public int Error { get; private set; }
    }

    public class Device
    {
        internal Device(string name) { Name = name; }
        public string Name { get; private set; }
        /// <summary>
        /// The product type is fixed for every device, whereas NI-DAQmx reports the installed
        /// board.
        /// </summary>
        public string ProductType { get { return "PCI-6071E"; } }
    }

    public class DaqSystem
    {
        public static readonly DaqSystem Local = new DaqSystem();
        public long DriverMajorVersion { get { return 9; } }
        public long DriverMinorVersion { get { return 2; } }

        public Device LoadDevice(string deviceName)
        {
            // Any name beginning with "dev" loads, whereas NI-DAQmx throws for a device that is
            // not in the system.
            if (!deviceName.StartsWith("dev", StringComparison.OrdinalIgnoreCase))
                throw new DaqException("Device not found: " + deviceName, -200220);
            return new Device(deviceName);
        }

        // Analog output waveform last written per physical channel ("dev1/ao0"), and whether it regenerates.
        internal readonly Dictionary<string, double[]> Outputs = new Dictionary<string, double[]>();
        internal readonly Dictionary<string, bool> OutputsRegenerate = new Dictionary<string, bool>();
    }

    /// <summary>Expands "Dev1/ai0:7, Dev1/ai16:23" into "dev1/ai0" ... "dev1/ai23".</summary>
    internal static class PhysicalChannels
    {
        public static List<string> Expand(string spec)
        {
            var list = new List<string>();
            foreach (string part in spec.Split(','))
            {
                string p = part.Trim().ToLowerInvariant();
                int slash = p.LastIndexOf('/');
                string prefix = p.Substring(0, slash + 1), tail = p.Substring(slash + 1);
                int digit = tail.IndexOfAny("0123456789".ToCharArray());
                if (digit < 0) { list.Add(p); continue; }
                string kind = tail.Substring(0, digit);
                string[] range = tail.Substring(digit).Split(':');
                int from = int.Parse(range[0]), to = range.Length > 1 ? int.Parse(range[1].Replace(kind, "")) : from;
                for (int i = from; i <= to; i++)
                    list.Add(prefix + kind + i);
            }
            return list;
        }
    }

    public class Task : IDisposable
    {
        internal readonly List<string> Channels = new List<string>();
        internal DateTime StartTime;
        internal long SamplesRead;
        internal bool Running;

        public Task(string taskName)
        {
            Name = taskName;
            AIChannels = new AIChannelCollection(this);
            AOChannels = new AOChannelCollection(this);
            DOChannels = new DOChannelCollection(this);
            Timing = new Timing();
            Triggers = new Triggers();
            Stream = new DaqStream(this);
        }

        public string Name { get; private set; }
        public AIChannelCollection AIChannels { get; private set; }
        public AOChannelCollection AOChannels { get; private set; }
        public DOChannelCollection DOChannels { get; private set; }
        public Timing Timing { get; private set; }
        public Triggers Triggers { get; private set; }
        public DaqStream Stream { get; private set; }

        /// <summary>Verify: the stand-in device accepts every configuration.</summary>
        public void Control(TaskAction action) { }

        public void Start()
        {
            StartTime = DateTime.UtcNow;
            SamplesRead = 0;
            Running = true;
        }

        public void Stop() { Running = false; }

        /// <summary>The stand-in device outputs a finite generation at once, so it is always done.</summary>
        public void WaitUntilDone() { }

        public void Dispose() { Running = false; }
    }

    public class AIChannelCollection
    {
        private readonly Task task;
        internal AIChannelCollection(Task task) { this.task = task; }

        /// <summary>
        /// Terminal configuration, minimum and maximum are ignored, so readings are not limited to
        /// the range. Null is returned where NI-DAQmx returns the created channel object.
        /// </summary>
        public object CreateVoltageChannel(string physicalChannelName, string nameToAssignChannel, AITerminalConfiguration terminalConfiguration,
            double minimumValue, double maximumValue, AIVoltageUnits units)
        {
            task.Channels.AddRange(PhysicalChannels.Expand(physicalChannelName));
            return null;
        }
    }

    public class AOChannelCollection
    {
        private readonly Task task;
        internal AOChannelCollection(Task task) { this.task = task; }

        public object CreateVoltageChannel(string physicalChannelName, string nameToAssignChannel, double minimumValue, double maximumValue, AOVoltageUnits units)
        {
            task.Channels.AddRange(PhysicalChannels.Expand(physicalChannelName));
            return null;
        }
    }

    public class DOChannelCollection
    {
        private readonly Task task;
        internal DOChannelCollection(Task task) { this.task = task; }

        public object CreateChannel(string lines, string nameToAssignChannel, ChannelLineGrouping grouping)
        {
            task.Channels.AddRange(PhysicalChannels.Expand(lines));
            return null;
        }
    }

    public class Timing
    {
        public double SampleClockRate { get; set; } = 1000.0;
        public SampleQuantityMode SampleQuantityMode { get; set; } = SampleQuantityMode.FiniteSamples;

        public void ConfigureSampleClock(string signalSource, double rate, SampleClockActiveEdge activeEdge, SampleQuantityMode sampleMode, int samplesPerChannel)
        {
            SampleClockRate = rate;
            SampleQuantityMode = sampleMode;
        }

        public void ConfigureSampleClock(string signalSource, double rate, SampleClockActiveEdge activeEdge, SampleQuantityMode sampleMode)
        {
            ConfigureSampleClock(signalSource, rate, activeEdge, sampleMode, 1000);
        }
    }

    public class Triggers
    {
        public StartTrigger StartTrigger { get; } = new StartTrigger();
    }

    public class StartTrigger
    {
        /// <summary>
        /// The trigger is not armed; reads are timed from Start, whereas NI-DAQmx holds acquisition
        /// until the edge arrives.
        /// </summary>
        public void ConfigureDigitalEdgeTrigger(string source, DigitalEdgeStartTriggerEdge edge) { }

        public void ConfigureNone() { }
    }

    public class DaqStream
    {
        internal DaqStream(Task task) { Task = task; }
        internal Task Task { get; private set; }
    }

    public class AnalogMultiChannelReader
    {
        private readonly Task task;
        public AnalogMultiChannelReader(DaqStream stream) { task = stream.Task; }

        /// <summary>Waits until the sample clock has produced the samples, then returns them as [channel, sample].</summary>
        public double[,] ReadMultiSample(int samplesPerChannel)
        {
            if (!task.Running)
                task.Start();
            long first = task.SamplesRead;
            task.SamplesRead += samplesPerChannel;
            // There is no timeout. The reader sleeps as long as the clock needs, whereas NI-DAQmx
            // throws once the stream timeout passes.
            TimeSpan due = TimeSpan.FromSeconds(task.SamplesRead / task.Timing.SampleClockRate) - (DateTime.UtcNow - task.StartTime);
            if (due > TimeSpan.Zero)
                Thread.Sleep(due);
            double[,] data = new double[task.Channels.Count, samplesPerChannel];
            for (int c = 0; c < task.Channels.Count; c++)
            {
                string ao = task.Channels[c].Replace("/ai", "/ao");
                double[] wave;
                bool regenerate;
                lock (DaqSystem.Local)
                {
                    if (!DaqSystem.Local.Outputs.TryGetValue(ao, out wave))
                        continue;
                    regenerate = DaqSystem.Local.OutputsRegenerate[ao];
                }
                if (wave.Length == 0)
                    continue;
                for (int i = 0; i < samplesPerChannel; i++)
                {
                    long k = first + i;
                    data[c, i] = regenerate ? wave[k % wave.Length] : wave[System.Math.Min(k, wave.Length - 1)];
                }
            }
            return data;
        }
    }

    public class AnalogMultiChannelWriter
    {
        private readonly Task task;
        public AnalogMultiChannelWriter(DaqStream stream) { task = stream.Task; }

        /// <summary>Writes data as [channel, sample]; the device outputs it from the task's start.</summary>
        public void WriteMultiSample(bool autoStart, double[,] data)
        {
            // Written data is visible to readers at once, even before the task starts. A row count
            // that differs from the channel count is not rejected, unlike NI-DAQmx.
            lock (DaqSystem.Local)
            {
                for (int c = 0; c < task.Channels.Count && c < data.GetLength(0); c++)
                {
                    double[] wave = new double[data.GetLength(1)];
                    for (int i = 0; i < wave.Length; i++)
                        wave[i] = data[c, i];
                    DaqSystem.Local.Outputs[task.Channels[c]] = wave;
                    DaqSystem.Local.OutputsRegenerate[task.Channels[c]] = task.Timing.SampleQuantityMode == SampleQuantityMode.ContinuousSamples;
                }
            }
            if (autoStart)
                task.Start();
        }
    }

    public class DigitalSingleChannelWriter
    {
        private readonly Task task;
        public DigitalSingleChannelWriter(DaqStream stream) { task = stream.Task; }

        /// <summary>
        /// The line values are ignored, so no digital line changes, unlike NI-DAQmx.
        /// </summary>
        public void WriteSingleSampleMultiLine(bool autoStart, bool[] data)
        {
            if (autoStart)
                task.Start();
        }
    }
}
