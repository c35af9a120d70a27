/*
 * Carries a single control flag, fixed at construction, that marks a packet as a stop or an exit
 * signal.
 */
using System;


namespace ZenbeLor.Mobius.Logic
{
    public class ControlPacketEventArgs: EventArgs
    {
		private readonly ControlFlags flags;

        public ControlPacketEventArgs(ControlFlags flags)
        {
            this.flags = flags;
        }

		public ControlFlags Flags
		{
			get { return flags;}
		}

		public enum ControlFlags
		{
			 StopPacket // 0
			,ExitPacket // 1
		}

    }
}
