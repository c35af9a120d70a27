/*
 * Event data with a stimulator number and its target channels; the target array is kept and
 * returned as passed, so the sender and handlers share one array.
 */
using System;


namespace ZenbeLor.Mobius.Nodes.Gui
{
	/// <summary>
	/// Summary description for StimChannelArgs.
	/// </summary>
	public class StimChannelArgs : EventArgs
	{ 
		private int stimulator;
		private int[] stimTargets;

		public StimChannelArgs( int stimulator ,  int[] stimTargets )
		{
			this.stimulator = stimulator;
			this.stimTargets = stimTargets;
		}
		public int Stimulator
		{
			get
			{
				return stimulator;
			}
		}
		public int[] StimTargets
		{
			get
			{
				return stimTargets;
			}
		}
	}

}
