using System;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Event args class for (filtered and destimulated and 60Hz if on) ACV Data packets
    /// </summary>
    public class DataPacketEventArgs : EventArgs
    {
        private object data;    //!<brief The actual data being sent

        public DataPacketEventArgs(object data)
        {
            this.data = data;
        }

        public object Data
        {
            get { return data; }
        }
    }
}
