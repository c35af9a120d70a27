/*
 * Queues a detected spike so that it can be followed from the end of one trace into the next. It
 * holds its own clone of the spike's trace together with the cluster, the number of points before
 * the peak, a sign and a channel. Only the cluster can change after construction, and the peak
 * time is the x-value at index preSize_pts.
 */
using System;

namespace ZenbeLor.Mobius.Logic {
    // A small class to que and track Spikes past the
    // end of a trace into the next trace.
    public class Spike : ICloneable {
        private int cluster;
        private readonly Trace trace;
        private readonly int preSize_pts;
        private readonly int sign;
        private int channel;
        public Spike(Trace trace, int cluster, int preSize_pts, int sign, int channel) {
            // The caller's trace is cloned, not stored; a null trace throws NullReferenceException
            // here.
            this.trace = (Trace)trace.Clone();
            this.cluster = cluster;
            this.preSize_pts = preSize_pts;
            this.sign = sign;
            this.channel = channel;
        }

        public object Clone() {
            // The stored trace goes through the constructor, which clones it again.
            return new Spike(trace, cluster, preSize_pts, sign, channel);
        }

        public int Channel {
            get { return channel; }
        }
        public int PreSize_pts {
            get { return preSize_pts; }
        }
        public int Sign {
            get { return sign; }
        }
        public int Cluster {
            get { return cluster; }
            set { cluster = value; }
        }

        public Trace Trace {
            get { return trace; }
        }

        // the peak of the trace (it might not match the cluster class) 
        // will go away when we use the slope arrays to find spike peak times
        public double PeakTime_ms {
            get {
                // At least preSize_pts + 2 points are required: with preSize_pts 10, a trace with
                // fewer than 12 x-values throws.
                if (trace == null || trace.XValues == null || preSize_pts + 1 >= trace.XValues.Length) {
                    throw new Exception("Spike: PeakTime_ms has bad input!");
                }
                return trace.XValues[preSize_pts];
            }
        }
    }
}
