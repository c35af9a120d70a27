/*
 * Models stimulator output waveforms, acquisition node settings and sorted spike results, and
 * saves and loads the first two as XML. StimulatorPattern keeps one stimulator's waveform as
 * editable WaveParams segments and derives a continuous sample array on demand. Each segment edit
 * sets a dirty flag, and the next read of Length or ContinuousDaqWaveform_V_ref rebuilds and
 * clamps the cached array. The incremented variants build new data from a copy on each call.
 * AcquireMed64R2PacingSettings gathers channel, filter, timing and interval settings and owns a
 * StimulationSettings seeded with a default pulse; it writes them as a flat <node_settings> block
 * and passes the nested <stimulation> block to that object. TypeSortedSpikeData pairs copied spike
 * data with copied cluster means and passes ASCII saving on to the spike data.
 */
namespace ZenbeLor.Mobius.AcquireMed64R3Data {
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using Tools.Diagnostics;

    public class StimulatorPattern : ICloneable {
        /// <summary>
        /// This is only the starting repetition count for a new WaveParams; the Repetitions
        /// property reads and writes the WaveParams, not this field.
        /// </summary>
        private int repetitions=1;
        private WaveParams waveParams;
        /// <summary>
        /// Cached samples derived from waveParams and clipped to -2..+2; null when the wave
        /// parameters produce no waveform.
        /// </summary>
        private double[] daqWaveform_V;
        private bool enabled;
        /// <summary>
        /// Set by every segment edit, by Repetitions and by the target setter, and cleared by
        /// UpdateContinuousWaveform; while it is set, daqWaveform_V may not match waveParams.
        /// </summary>
        private bool dirty;
        private double amplitudeIncrement_uA;
        private bool autoIncrementOn;
        /// <summary>
        /// Target slots, 64 of them after the counted constructor, Clone or ReadFromXml, with -1
        /// marking an empty slot.
        /// </summary>
        int[]                   targetChannels;
        int                     numStimTargets=64;
        /// <summary>
        /// Always true, so the incremented waveform is multiplied by 10 after the gain division;
        /// SaveToStream writes it, but ReadFromXml ignores it.
        /// </summary>
        readonly bool variable = true;

        /// <summary>
        /// Leaves waveParams and targetChannels null, so an object built only this way returns null
        /// from Clone; Clone itself uses this constructor and then assigns every field.
        /// </summary>
        public StimulatorPattern() {}

        /// <summary>
        /// Only 64 is accepted; any other count throws. The WaveParams starts with one repetition
        /// and 20000, the same rate StimulationSettings.GetStimXYVals uses for its 0.05 ms step.
        /// Setting dirty makes the first read build the waveform.
        /// </summary>
        public StimulatorPattern(int numStimTargets)
        {
            if (numStimTargets != 64)
            {
                throw new Exception("Problem in StimulatorPattern constructor: Number of stim targets less than 64!");
            }
            this.numStimTargets = numStimTargets;
            waveParams = new WaveParams(repetitions,20000);
            targetChannels = new int[64];
            for(int i=0;i<targetChannels.Length;i++)
                targetChannels[i] = -1;
            dirty = true;
        }

        /// <summary>
        /// Returns null when waveParams is null. The waveform cache is copied along with the dirty
        /// flag, so a clean copy does not need to rebuild.
        /// </summary>
        public object Clone() {
            if (waveParams == null)
                return null;
            StimulatorPattern sp = new StimulatorPattern();
            sp.waveParams = (WaveParams)waveParams.Clone();
            sp.daqWaveform_V = daqWaveform_V == null ? null : (double[])daqWaveform_V.Clone();
            sp.enabled = enabled;
            sp.dirty = dirty;
            sp.amplitudeIncrement_uA = amplitudeIncrement_uA;
            sp.autoIncrementOn = autoIncrementOn;
            sp.numStimTargets = numStimTargets;
            // The copy always gets 64 slots: a shorter source is padded with -1 and a longer one
            // is cut. For example, a 10-entry list yields those 10 values followed by 54 slots of
            // -1.
            sp.targetChannels = new int[64];
            for(int i=0;i<sp.targetChannels.Length;i++)
                sp.targetChannels[i] = (targetChannels != null && i < targetChannels.Length) ? targetChannels[i] : -1;
            return sp;
        }

        public bool AutoIncrementOn {
            get { return autoIncrementOn; } 
            set { autoIncrementOn = value; }
        }

        public double AmplitudeIncrement_uA {
            get { return amplitudeIncrement_uA; } 
            set { amplitudeIncrement_uA = value; }
        }

        public bool Enabled {
            get { return enabled; } 
            set { enabled = value; }
        }

        /// <summary>
        /// Returns a copy, so changing it neither alters this pattern nor marks it dirty; edits
        /// must go through the segment methods below.
        /// </summary>
        public WaveParams WaveParams_cpy {
            get { return (WaveParams)waveParams.Clone(); }
        }

        /// <summary>
        /// Each segment edit goes to WaveParams and sets dirty, so the cached waveform is rebuilt
        /// lazily on the next read rather than after every edit.
        /// </summary>
        public void AddSegment(WaveSegment ws) {
            waveParams.AppendSegment(ws);
            dirty = true;
        }

        public void DeleteSegment(int index) {
            waveParams.DeleteSegment(index);
            dirty = true;
        }

        public void InsertSegment(int index, WaveSegment ws) {
            waveParams.InsertSegment(index, ws);
            dirty = true;
        }

        public void DeleteAllSegments() {
            waveParams.DeleteAllSegments();
            dirty = true;
        }

        public void ReplaceSegment(int index, WaveSegment ws) {
            waveParams.ReplaceSegment(index, ws);
            dirty = true;
        }

        // update the continuous (waveform) representation of the waveparams
        private void UpdateContinuousWaveform() {
         
            // Clips every sample to -2..+2: 2.5 becomes 2, -3 becomes -2, and 1.2 is kept. A null
            // waveform clears the cache and still clears dirty, so it is not recomputed until the
            // next edit.
            double[] wf;
            waveParams.GetContinuousWaveform(out wf);
            if (wf == null) {
                daqWaveform_V = null;
                dirty = false;
                return;
            }

            int numV = wf.Length;
            daqWaveform_V = new double[numV];

            for (uint i=0; i<numV; i++) {
                double V_raw = wf[i];
                if (V_raw < -2) daqWaveform_V[i] = -2;
                else if (V_raw > +2) daqWaveform_V[i] = +2;
                else daqWaveform_V[i] = V_raw;
            }
            dirty = false;
        }

        /// <summary>
        /// Rebuilds first if dirty, and reports 0 when no waveform exists.
        /// </summary>
        public int Length{
            get{
                if(dirty)
                {
                    UpdateContinuousWaveform();
                }
                if(daqWaveform_V!=null)
                    return daqWaveform_V.Length;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Returns the cached array itself, not a copy, after any pending rebuild; the result may
        /// be null.
        /// </summary>
        public double[] ContinuousDaqWaveform_V_ref {
            get {
                if(dirty)
                {
                    UpdateContinuousWaveform();
                }
                return daqWaveform_V;
            }
        }

        // This get's the continuous wave form but increments the amplitude by the amount specified
        public double[] GetIncrementedContinuousDaqWaveform_V(int loopNumber) 
        {
            // Works on a copy, so neither waveParams, the cache nor dirty changes.
            WaveParams wp = (WaveParams)waveParams.Clone();
            double autoIncAmount;
            if (autoIncrementOn) 
            {
                // Scales by loopNumber+1, so loop 0 already adds one increment. With an increment
                // of 5, loop 2 adds 15 here, while GetIncrementedWaveParams, which uses
                // loopNumber, would add 10.
                autoIncAmount = amplitudeIncrement_uA*(loopNumber+1);
            }
            else 
            {
                autoIncAmount = 0;
            }
            PDebug.Tag(this, "loopNumber = "+loopNumber+" AutoIncAmount = "+autoIncAmount);
            // An increment whose magnitude is 2000 or more is skipped entirely, so the amplitude
            // stays unchanged rather than being capped.
            if(Math.Abs(autoIncAmount)<2000)
                wp.IncrementAmplitude(autoIncAmount);

            double[] wf;
            wp.GetContinuousWaveform(out wf);

            if (wf == null) {
                return null;
            }

            int numV = wf.Length;
            // Each sample is divided by 200 and then, since variable is true, multiplied by 10, a
            // net division by 20, and the result is clipped to -10..+10. For example, -20 becomes
            // -1, and 250 gives 12.5, which is clipped to 10.
            const double gainFactor = 200;

            double[] convertedWf = new double[numV];

            for (uint i=0; i<numV; i++)
            {
                double V_raw = wf[i];
                double V_converted = V_raw/gainFactor; 
                if(variable) V_converted = V_converted * 10;

                if (V_converted < -10)
                    convertedWf[i] = -10;
                else if (V_converted > +10)
                    convertedWf[i] = +10;
                else
                    convertedWf[i] = V_converted;
            }
            return convertedWf;
        }

        /// <summary>
        /// Returns a modified copy of the wave parameters without building samples. The increment
        /// is amplitudeIncrement_uA times loopNumber, so loop 0 is unchanged, and the same 2000
        /// limit applies.
        /// </summary>
        public WaveParams GetIncrementedWaveParams(int loopNumber) 
        {
            WaveParams wp = (WaveParams)waveParams.Clone();
            double autoIncAmount;
            if (autoIncrementOn) 
            {
                autoIncAmount = amplitudeIncrement_uA*loopNumber;
            }
            else 
            {
                autoIncAmount = 0;
            }
            PDebug.Tag(this, "loopNumber = "+loopNumber+" AutoIncAmount = "+autoIncAmount);
            if(Math.Abs(autoIncAmount)<2000)
                wp.IncrementAmplitude(autoIncAmount);

            return wp;
        }

        /// <summary>
        /// Reads and writes the count held by WaveParams; negative values throw, zero is accepted,
        /// and every accepted set marks the pattern dirty.
        /// </summary>
        public int Repetitions{
            get{ return waveParams.Repetitions; }
            set{ 
                if (value<0) throw PDebug.Ex(this, "Invalid number of repetitions"); 
                waveParams.Repetitions = value;
                dirty=true;
            }
        }
        /// <summary>
        /// The getter hands out the live array, so element writes change this pattern without
        /// setting dirty. The setter stores the given array by reference and sets dirty.
        /// </summary>
        public int[] SelectedTargetChannels
        {
            get{ return targetChannels;}
            set{ targetChannels = value; dirty=true;}
        }

        /// <summary>
        /// Resets every slot to -1 in place without setting dirty; targetChannels must not be null
        /// here.
        /// </summary>
        public void ClearTargetChannels()
        {
            for(int i=0;i<targetChannels.Length;i++)
                targetChannels[i] = -1;
        }

        /// <summary>
        /// Writes one &lt;stimulator&gt; block. The amplitude increment and segment values are
        /// formatted with the invariant culture, matching how ReadFromXml parses them, and booleans
        /// come out as True or False.
        /// </summary>
        public void SaveToStream(System.IO.StreamWriter sw) {
            sw.WriteLine("            <stimulator>");

            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>",
                "enabled",Enabled));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>",
                "variable", variable));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>",
                "repetitions",Repetitions));
            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "                    <{0}>{1}</{0}>",
                "amplitude_increment_uA",AmplitudeIncrement_uA));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>",
                "auto_increment_on",AutoIncrementOn));

            // Each segment becomes one element holding type code, duration and amplitude separated
            // by single spaces; type code 1, duration 2 and amplitude -20 are written as 1 2 -20.
            int n = waveParams.NumSegments;
            for (int i=0; i<n; i++) {
                WaveSegment ws = waveParams.GetSegment_cpy(i);
                sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "                    <{0}>{1} {2} {3}</{0}>",
                    "wave_segment",(int)ws.Type,ws.Duration_ms,ws.Amplitude_uA));
            }
            // Target slots are written separated by spaces, including every -1, with no trailing
            // space; nothing is written when the list is null.
            if(targetChannels!=null)
            {
                sw.Write(string.Format("                    <{0}>",
                    "targetChannels"));

                for(int i=0;i<targetChannels.Length;i++)
                {
                    if(i<targetChannels.Length-1)
                        sw.Write(string.Format("{0} ",targetChannels[i]));
                    else
                        sw.Write(string.Format("{0}",targetChannels[i]));
                }
                sw.WriteLine(string.Format("</{0}>","targetChannels"));
            }
            sw.WriteLine("            </stimulator>");
        }

        /// <summary>
        /// Replaces the segments with a new WaveParams using the starting repetition count, then
        /// appends each stored segment, so earlier segments are discarded. Flags record which
        /// element the reader is inside, and each text node is routed by them. Values missing from
        /// the stream, such as enabled or the increment, keep their current values. Reading stops
        /// at the closing stimulator tag.
        /// </summary>
        public void ReadFromXml (XmlTextReader tr) {
            waveParams = new WaveParams(repetitions, 20000 );
            dirty = true;
            bool enabled_b = false;
            bool repetitions_b = false;
            bool targetChannels_b = false;
            bool amplitudeIncrement_b = false;
            bool autoIncrementOn_b = false;
            bool waveSegment_b = false;
            
            while(tr.Read()) {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.Text||
                    tr.NodeType == XmlNodeType.EndElement) {
                    
                    if (tr.NodeType == XmlNodeType.Element) {
                        // After a match, continue skips the rest of this iteration. Unknown
                        // elements such as variable set no flag, so their text is ignored.
                        if (tr.Name == "enabled") { enabled_b = true;  continue; }
                        if (tr.Name == "repetitions") { repetitions_b = true; continue; }
                        if (tr.Name == "targetChannels") { targetChannels_b = true; continue; }
                        if (tr.Name == "amplitude_increment_uA") { amplitudeIncrement_b = true; continue; }
                        if (tr.Name == "auto_increment_on") { autoIncrementOn_b = true; continue; }
                        if (tr.Name == "wave_segment") { waveSegment_b = true; continue; }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement) {
                        if (tr.Name == "enabled") { enabled_b = false;  continue; }
                        if (tr.Name == "repetitions") { repetitions_b = false; continue; }
                        if (tr.Name == "targetChannels") { targetChannels_b = false; continue; }
                        if (tr.Name == "amplitude_increment_uA") { amplitudeIncrement_b = false; continue; }
                        if (tr.Name == "auto_increment_on") { autoIncrementOn_b = false; continue; }
                        if (tr.Name == "wave_segment") { waveSegment_b = false; continue; }
                        if (tr.Name == "stimulator") { return; }
                    }
                    if(tr.NodeType == XmlNodeType.Text) {
                        // Only the exact text True enables the pattern, which matches how bool
                        // values are written.
                        if (enabled_b) { Enabled = (tr.Value=="True"); }
                        // Goes through the Repetitions setter, so a negative value throws and
                        // dirty is set.
                        if (repetitions_b) { Repetitions = Convert.ToInt32(tr.Value); }
                        if (amplitudeIncrement_b) { AmplitudeIncrement_uA = Convert.ToDouble(tr.Value, CultureInfo.InvariantCulture); }
                        if (autoIncrementOn_b) { AutoIncrementOn = Convert.ToBoolean(tr.Value); }
                        if (waveSegment_b) {
                            string[] s = (tr.Value).Split(new char[]{' '});
                            WaveSegment.SegmentType segType = (WaveSegment.SegmentType)Convert.ToInt32(s[0]);
                            double segDuration = Convert.ToDouble(s[1], CultureInfo.InvariantCulture);
                            double segAmplitude = Convert.ToDouble(s[2], CultureInfo.InvariantCulture);
                            // Loaded amplitudes are clipped to -2..+2, so a saved -20 reads back
                            // as -2; AddSegment then sets dirty.
                            if (segAmplitude>2.0) { segAmplitude = 2.0; }
                            else if (segAmplitude < -2.0) { segAmplitude = -2.0; }
                            WaveSegment ws = new WaveSegment(segType, segDuration, segAmplitude);
                            AddSegment(ws);
                        }
                        if(targetChannels_b)
                        {
                            string str = (tr.Value);
                            char ch = ' ';
                            string[] tval = str.Split(ch);
                            // Any targetChannels text replaces the list with 64 slots of -1 and
                            // fills them by token position. An empty token from a double space
                            // therefore leaves -1 at its position, and tokens past the 64th are
                            // dropped; the text "5  7" gives 5, -1, 7 and then -1s.
                            targetChannels = new int[64];
                            for(int i=0;i<targetChannels.Length;i++)
                                targetChannels[i] = -1;
                            for(int i=0;i<tval.Length && i<targetChannels.Length;i++)
                            {
                                if(tval[i]!=" " && tval[i] != "")
                                {
                                    targetChannels[i] = Convert.ToInt32(tval[i]);
                                }
                            }
                        }
                    } // end if text
                } // if right node type
            } // while
        } // func
    }
}
namespace ZenbeLor.Mobius.AcquireMed64R2PacingData {
    using System;
    using System.Xml;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Security;

    using ZenbeLor.Mobius.Logic;
    using AcquireMed64R3Data;
    using ZenbeLor.Tools.Math;

    using StringDefinedBoolArray = Tools.String.StringDefinedBoolArray;

    public class AcquireMed64R2PacingSettings : BaseNodeSettings {
        /// <summary>
        /// The number of channel flags kept in activeChannels and requested when active_channels is
        /// parsed.
        /// </summary>
        private const int nChannels = 64;

        private bool enableStorageAcquireNode;
        private bool[] activeChannels;
		private string filenameModifier=string.Empty;
        private int gain=1;
        private double lowCutFilter_Hz=1;
        private double highCutFilter_Hz=10000;
        private double electrodeVoltageRange_uV=23041.47;
		private int durationHours;
		private int durationMinutes;
        private double durationSeconds=0.5;
        private int numTraces=1;
        private int intervalEveryHours;
        private int intervalEveryMinutes;
        private double intervalEverySeconds=1.0;
        private bool doingInterval;
        private bool loopBack;
        private bool preAmpGain = true;
        private bool mobiusHeartBeat;
        /// <summary>
        /// The owned stimulation protocol; ReadFromXml fills it in place, and Clone replaces it
        /// with a copy.
        /// </summary>
        public StimulationSettings stimulation = new StimulationSettings();
        private bool acqWarningBeep;
        private bool multiplex;

        /// <summary>
        /// All 64 channels start active. Stimulators 0 and 1 of step 0 each get the same three
        /// segments: constant 0 for 49, a pulse of -20 for 2, and constant 0 for 49, a total
        /// duration of 100. Only stimulator 0 is enabled.
        /// </summary>
        public AcquireMed64R2PacingSettings() {
            activeChannels = new bool[nChannels];
            for (int i=0; i<nChannels; i++) { activeChannels[i] = true; }

            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Const, 49, 0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Pulse, 2, -20));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Const, 49, 0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Const, 49, 0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Pulse, 2, -20));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Const, 49, 0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).Enabled=true;
        }

        /// <summary>
        /// Starts from a newly constructed object, whose default pulse pattern is discarded once
        /// stimulation is replaced by a clone of this one; the channel flags are copied into a new
        /// array.
        /// </summary>
        public override object Clone() {
            AcquireMed64R2PacingSettings s = new AcquireMed64R2PacingSettings();
            s.filenameModifier = filenameModifier;
            s.enableStorageAcquireNode = enableStorageAcquireNode;
            s.gain = gain;
            s.lowCutFilter_Hz = lowCutFilter_Hz;
            s.highCutFilter_Hz = highCutFilter_Hz;
            s.electrodeVoltageRange_uV = electrodeVoltageRange_uV;
            s.activeChannels = (bool[]) activeChannels.Clone();
            s.durationHours = durationHours;
            s.durationMinutes = durationMinutes;
            s.durationSeconds = durationSeconds;
            s.numTraces = numTraces;
            s.intervalEveryHours = intervalEveryHours;
            s.intervalEveryMinutes = intervalEveryMinutes;
            s.intervalEverySeconds = intervalEverySeconds;
            s.doingInterval = doingInterval;
            s.stimulation = (StimulationSettings)stimulation.Clone();
            s.loopBack = loopBack;
            s.preAmpGain = preAmpGain;
            s.mobiusHeartBeat = mobiusHeartBeat;
            s.acqWarningBeep = acqWarningBeep;
            s.multiplex = multiplex;
            return s;
        }

        public bool Multiplex {
            get { return multiplex; }
            set { multiplex = value; }
        }

        public bool AcqWarningBeep {
            get { return acqWarningBeep; }
            set { acqWarningBeep = value; }
        }

        public bool PreAmpGain {
            get { return preAmpGain; }
            set { preAmpGain = value; }
        }

        public bool LoopBack {
            get { return loopBack; }
            set { loopBack = value; }
        }

        public bool MobiusHeartBeat {
            get { return mobiusHeartBeat; }
            set { mobiusHeartBeat = value; }
        }

        public bool DoingInterval{
            get{ return doingInterval; }
            set{ doingInterval = value; }
        }

        public bool EnableStorageAcquireNode {
            get { return enableStorageAcquireNode; }
            set { enableStorageAcquireNode = value; }
        }

        public string FilenameModifier {
            get { return filenameModifier; }
            set { filenameModifier = value; }
        }

        public double HighCutFilter_Hz {
            get { return highCutFilter_Hz; }
            set { highCutFilter_Hz = value; }
        }

        public double LowCutFilter_Hz {
            get { return lowCutFilter_Hz; }
            set { lowCutFilter_Hz = value; }
        }

        public double ElectrodeVoltageRange_uV {
            get { return electrodeVoltageRange_uV; }
            set { electrodeVoltageRange_uV = value; }
        }

        public int Gain {
            get { return gain; }
            set { gain = value; }
        }

        /// <summary>
        /// The getter returns a copy. The setter copies into the existing array and ignores null;
        /// the value must be no longer than that array, and a shorter value changes only the
        /// leading entries.
        /// </summary>
        public bool[] ActiveChannels_cpy {
            get { if(activeChannels!=null) return (bool[])activeChannels.Clone(); else return null; }
            set { if (value!=null) value.CopyTo(activeChannels,0); }
        }

        public int DurationHours{
            get { return durationHours; }
            set { durationHours = value; }
        }
        public int DurationMinutes{
            get { return durationMinutes; }
            set { durationMinutes = value; }
        }
        public double DurationSeconds{
            get { return durationSeconds; }
            set { durationSeconds = value; }
        }
        public int NumTraces{
            get { return numTraces; }
            set { numTraces = value; }
        }
        public int IntervalEveryHours{
            get { return intervalEveryHours; }
            set { intervalEveryHours = value; }
        }
        public int IntervalEveryMinutes{
            get { return intervalEveryMinutes; }
            set { intervalEveryMinutes = value; }
        }
        public double IntervalEverySeconds{
            get { return intervalEverySeconds; }
            set { intervalEverySeconds = value; }
        }

        /// <summary>
        /// In volts.
        /// </summary>
        public double DaqVoltageRange_V {
            // Divides the stored value by 1000: the default 23041.47 gives 23.04147.
            get{ return (ElectrodeVoltageRange_uV*1e3)/1e6; }
        }

	// note: durationMinutes, etc are ints, durationSeconds=double, totalMillisec are doubles
        public double DurationTotalMilliseconds{
            // Splits fractional seconds into whole milliseconds, truncating. For 1 h, 2 min and
            // 3.25 s, ms is 250 and the total is 3,723,250; the default 0.5 s gives 500, and
            // fractions below a millisecond are dropped.
            get{
                int ms = (int)(1000*(durationSeconds-(int)durationSeconds));
                TimeSpan ts = new TimeSpan(0, durationHours, durationMinutes, (int)durationSeconds, ms);
                return ts.TotalMilliseconds;
            }
        }
        public double IntervalTotalMilliseconds{
            get{
                // Uses the same split as the duration; the default 1.0 s gives 1000 ms.
                int ms = (int)(1000*(intervalEverySeconds-(int)intervalEverySeconds));
                TimeSpan ts = new TimeSpan(0, intervalEveryHours,intervalEveryMinutes, (int)intervalEverySeconds, ms);
                return ts.TotalMilliseconds;
            }
        }

        public int NumBlocksPerTrace{
            // Counts blocks of 500 ms, rounded up: 500 ms gives 1 block and 1200 ms gives 3.
            get{return (int)Math.Ceiling(DurationTotalMilliseconds/500.0);}
        }

        /// <summary>
        /// Writes one flat element per setting, escaping the file name so markup characters
        /// survive, and then the nested stimulation block. Numbers here use the current culture,
        /// and ReadFromXml parses them with the current culture too.
        /// </summary>
        public override void SaveToStream (System.IO.StreamWriter sw) {
            sw.WriteLine("            <node_settings>");
            string tag="";
            tag="filename"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>", tag, SecurityElement.Escape(filenameModifier)));
            tag="low_cut_filter_Hz"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,lowCutFilter_Hz));
            tag="high_cut_filter_Hz"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,highCutFilter_Hz));
            tag="daq_voltage_range_uV"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,electrodeVoltageRange_uV));
            tag="gain"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,gain));
            tag="active_channels"; 
                sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,StringDefinedBoolArray.ArrayToString(activeChannels)));
            tag="duration_h"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,durationHours));
            tag="duration_m"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,durationMinutes));
            tag="duration_s"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,durationSeconds));
            tag="acq_repetitions"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,numTraces));
            tag="interval_every_h"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,intervalEveryHours));
            tag="interval_every_m"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,intervalEveryMinutes));
            tag="interval_every_s"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,intervalEverySeconds));
            tag="enable_acquire_storage"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,EnableStorageAcquireNode));
            tag="preAmpGain"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,preAmpGain));
            tag="loopBack"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>",tag,LoopBack));
            tag="acqWarningBeep"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>", tag, acqWarningBeep));
            tag="multiplex"; sw.WriteLine(string.Format("                <{0}>{1}</{0}>", tag, multiplex));
            stimulation.SaveToStream(sw);
            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Uses the same one-flag-per-element scheme as StimulatorPattern.ReadFromXml and returns
        /// at the closing node_settings tag. Settings missing from the stream keep their current
        /// values.
        /// </summary>
        public override void ReadFromXml (XmlTextReader tr) {
            bool filename_b = false;
            bool low_b = false;
            bool high_b = false;
            bool daqVRangeuV_b = false;
            bool gain_b = false;
            bool channels_b = false;
            bool durationH_b = false;
            bool durationM_b = false;
            bool durationS_b = false;
            bool numRep_b = false;
            bool intervalH_b = false;
            bool intervalM_b = false;
            bool intervalS_b = false;
            bool acquireStore_b = false;
			bool preAmpGain_b = false;
            bool loopback_b = false;
            bool acqWarningBeep_b = false;
            bool multiplex_b = false;
            while(tr.Read()) {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.Text||
                    tr.NodeType == XmlNodeType.EndElement) {
                    if (tr.NodeType == XmlNodeType.Element) {
                        if (tr.Name == "filename") {filename_b = true; continue;}
                        if (tr.Name == "low_cut_filter_Hz") {low_b = true; continue;}
                        if (tr.Name == "high_cut_filter_Hz") {high_b = true; continue;}
                        if (tr.Name == "daq_voltage_range_uV") {daqVRangeuV_b = true; continue;}
                        if (tr.Name == "gain") {gain_b = true; continue;}
                        if (tr.Name == "active_channels") {channels_b = true; continue;}
                        if (tr.Name == "duration_h") {durationH_b = true; continue;}
                        if (tr.Name == "duration_m") {durationM_b = true; continue;}
                        if (tr.Name == "duration_s") {durationS_b = true; continue;}
                        if (tr.Name == "acq_repetitions") {numRep_b = true; continue;}
                        if (tr.Name == "interval_every_h") {intervalH_b = true; continue;}
                        if (tr.Name == "interval_every_m") {intervalM_b = true; continue;}
                        if (tr.Name == "interval_every_s") {intervalS_b = true; continue;}
                        if (tr.Name == "enable_acquire_storage") {acquireStore_b = true;  continue;}
						if (tr.Name == "preAmpGain") {preAmpGain_b = true;  continue;}
                        if (tr.Name == "loopBack") {loopback_b = true;  continue;}
                        if (tr.Name == "acqWarningBeep") { acqWarningBeep_b = true; continue; }
                        if (tr.Name == "multiplex") { multiplex_b = true; continue; }
                        if (tr.Name == "stimulation") { 
                            // Hands the reader to the stimulation object, which consumes
                            // everything up to the closing stimulation tag, so the stimulation's
                            // own elements never reach the flag checks here.
                            stimulation.ReadFromXml(tr); }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement) {
                        if (tr.Name == "filename") {filename_b = false; continue;}
                        if (tr.Name == "low_cut_filter_Hz") {low_b = false; continue;}
                        if (tr.Name == "high_cut_filter_Hz") {high_b = false; continue;}
                        if (tr.Name == "daq_voltage_range_uV") {daqVRangeuV_b = false; continue;}
                        if (tr.Name == "gain") {gain_b = false; continue;}
                        if (tr.Name == "active_channels") {channels_b = false; continue;}
                        if (tr.Name == "duration_h") {durationH_b = false; continue;}
                        if (tr.Name == "duration_m") {durationM_b = false; continue;}
                        if (tr.Name == "duration_s") {durationS_b = false; continue;}
                        if (tr.Name == "acq_repetitions") {numRep_b = false; continue;}
                        if (tr.Name == "interval_every_h") {intervalH_b = false; continue;}
                        if (tr.Name == "interval_every_m") {intervalM_b = false; continue;}
                        if (tr.Name == "interval_every_s") {intervalS_b = false; continue;}
                        if (tr.Name == "enable_acquire_storage") {acquireStore_b = false;  continue;}
						if (tr.Name == "preAmpGain") {preAmpGain_b = false;  continue;}
                        if (tr.Name == "multiplex") { multiplex_b = false; continue; }
                        if (tr.Name == "loopBack") {loopback_b = false;  continue;}
                        if (tr.Name == "acqWarningBeep") { acqWarningBeep_b = false; continue; }
                        if (tr.Name == "node_settings") {  return; }
                    }
                    if(tr.NodeType == XmlNodeType.Text) {
                        // The reader has already decoded escaped characters, which undoes the
                        // Escape in SaveToStream.
                        if (filename_b) {FilenameModifier = tr.Value; }
                        if (low_b) {LowCutFilter_Hz = Convert.ToDouble(tr.Value); }
                        if (high_b) {HighCutFilter_Hz = Convert.ToDouble(tr.Value); }
                        if (daqVRangeuV_b) {ElectrodeVoltageRange_uV = Convert.ToDouble(tr.Value); }
                        if (gain_b) {Gain = Convert.ToInt32(tr.Value); }
                        // Replaces activeChannels with the array parsed for nChannels flags
                        // instead of copying into the old one.
                        if (channels_b) {activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, nChannels); }
                        if (durationH_b) {DurationHours = Convert.ToInt32(tr.Value); }
                        if (durationM_b) {DurationMinutes = Convert.ToInt32(tr.Value); }
                        if (durationS_b) {DurationSeconds = Convert.ToDouble(tr.Value); }
                        if (numRep_b) {NumTraces = Convert.ToInt32(tr.Value); }
                        if (intervalH_b) {IntervalEveryHours = Convert.ToInt32(tr.Value); }
                        if (intervalM_b) {IntervalEveryMinutes = Convert.ToInt32(tr.Value); }
                        if (intervalS_b) {IntervalEverySeconds = Convert.ToDouble(tr.Value); }
                        if (acquireStore_b) {EnableStorageAcquireNode = Convert.ToBoolean(tr.Value); }
						if (preAmpGain_b) {PreAmpGain = Convert.ToBoolean(tr.Value); }
                        if (loopback_b) LoopBack = Convert.ToBoolean(tr.Value);
                        if (acqWarningBeep_b) { AcqWarningBeep = Convert.ToBoolean(tr.Value); }
                        if (multiplex_b) { Multiplex = Convert.ToBoolean(tr.Value); }
                    }
                }
            }
        }
    }
}
namespace ZenbeLor.Mobius.Logic {

    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class to hold all of the spike sorting output:
    /// the sorted spikes and the cluster means.
    /// </summary>
    public class TypeSortedSpikeData : ICloneable, Logic.ITypeSaveSpikeData {
        private TypeSpikeData spikeData;
        private TypeClusterMeans clusterMeans;

        /// <summary>
        /// Null arguments stay null; non-null ones pass through their copy constructors instead of
        /// being stored by reference.
        /// </summary>
        public TypeSortedSpikeData(TypeSpikeData spikeData, TypeClusterMeans clusterMeans) {
            // deep copies
            this.spikeData = spikeData == null ? null : new TypeSpikeData(spikeData);
            this.clusterMeans = clusterMeans == null ? null : new TypeClusterMeans(clusterMeans);
        }

        /// <summary>
        /// Passing its own fields to the constructor makes the clone copy them again rather than
        /// share them.
        /// </summary>
        public object Clone() {
            return new TypeSortedSpikeData(
                this.spikeData,
                this.clusterMeans);
        }

        /// <summary>
        /// Requires spikeData to be non-null; this property and FileNamePrefix both read from its
        /// block info.
        /// </summary>
        public DateTime SessionStartTime {
            get { return this.spikeData.BlockInfo.SessionStartTime; }
        }

        public string FileNamePrefix {
            get { return this.spikeData.BlockInfo.StorageNamePrefix; }
        }

        #region ITypeSaveSpikeDataMembers
        public TypeSpikeData SpikeData {
            get { return this.spikeData; }
        }

        public TypeClusterMeans ClusterMeans {
            get { return this.clusterMeans; }
        }

        /// <summary>
        /// Writes the SpikeData structure to the given stream.
        /// </summary>
        public void SaveAsciiToStream(System.IO.FileStream stream, bool firstBlockInTheFile,
            bool timeStampsOnly, int downSampleRate) {
            // Does nothing when there is no spike data; this method never writes the cluster
            // means.
            if (this.spikeData != null) {
                this.spikeData.SaveAsciiToStream(stream, firstBlockInTheFile, timeStampsOnly,
                    downSampleRate);
            }
        }
        #endregion ITypeSaveSpikeDataMembers
    }
}
