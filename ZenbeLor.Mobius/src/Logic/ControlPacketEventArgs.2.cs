/*
 * Event arguments carrying one of three control flags, set once in the constructor and read back
 * unchanged through Flags.
 */
using System;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Summary description for ControlPacketEventArgs.
	/// </summary>
	public class ControlPacketEventArgs : System.EventArgs
	{
		public enum ControlFlags { StopPacket, ExitPacket, BeforeStopPacket }
		private readonly ControlFlags flags;

		public ControlPacketEventArgs(ControlFlags flags)
		{
			this.flags = flags;
		}

		public ControlFlags Flags 
		{ 
			get
			{
				return this.flags;
			}
		}
	}
}
