/*
 * Tracks one input requirement of a graph step: which data type names it accepts, whether it is
 * optional or exclusive, and whether it is met and by which producer. A prereq starts unmet with
 * no producer. MarkAsMet records a producer once and MarkAsUnmet clears both, while the copy
 * constructor carries that state over with its own copy of the type array.
 */
using System;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// A pre-requisite of a node in the graph. A prerequisite has two components: 
	/// list of data types related to this prerequisite, and node id of the node producing this prereq.
	/// </summary>
	public class Prereq
	{
		private readonly bool isOptional;
		private readonly bool isExclusiveReceiver;

		public bool HasDatatype(string datatype)
		{
			if (datatypes == null) return false;
			for (int i = 0; i < datatypes.Length; i++)
			{
				// Matching uses exact, case-sensitive string equality, so a null datatype matches
				// only a null entry.
				if (datatypes[i] == datatype) return true;
			}
			return false;
		}

		public Prereq(bool isOptional, bool isExclusiveReceiver, string[] datatypes)
		{
			this.isOptional = isOptional;
			this.isExclusiveReceiver = isExclusiveReceiver;
			// Cloning means later changes to the caller's array cannot alter the accepted types of
			// this prereq.
			this.datatypes = (string[])datatypes.Clone();
			this.isMet = false;
			this.producerNodeId = null;
		}

		public Prereq(Prereq p)
		{
			this.isOptional = p.IsOptional;
			this.isExclusiveReceiver = p.IsExclusiveReceiver;
			this.datatypes = (string[]) p.datatypes.Clone();
			this.isMet = p.IsMet;
			this.producerNodeId = p.ProducerNodeId;
		}

		readonly string[] datatypes;
		bool isMet;
		string producerNodeId;

		public bool IsOptional
		{
			get { return isOptional; }
		}

		public bool IsExclusiveReceiver
		{
			get { return isExclusiveReceiver; }
		}


		public string[] Datatypes
		{
			get { return datatypes; }
		}


		public bool IsMet
		{
			get { return isMet; }
		}


		public string ProducerNodeId
		{
			get { return producerNodeId; }
		}



		public void MarkAsMet(string producerNodeId)
		{
			// A met prereq keeps its first producer, and a second call is logged and ignored; call
			// MarkAsUnmet first to reassign it.
			if (isMet)
			{
				PDebug.Tag(this, "Trying to meet a met prereq");
				return;
			}

			// Refusing a null producer keeps IsMet true paired with a non-null ProducerNodeId.
			if (producerNodeId == null)
			{
				PDebug.Tag(this, "producerNodeId is null");
				return;
			}

			isMet = true;
			this.producerNodeId = producerNodeId;
		}

		public void MarkAsUnmet()
		{
			isMet = false;
			producerNodeId = null;
		}

		public void PrintOnConsole()
		{
			Console.WriteLine(string.Format("IsMet: {0}", IsMet.ToString()));
			Console.WriteLine(string.Format("IsOptional: {0}", IsOptional.ToString()));
			Console.WriteLine(string.Format("IsExclusiveReceiver: {0}", IsExclusiveReceiver.ToString()));
			Console.Write("Datatypes:");

			if (datatypes == null)
			{
				Console.WriteLine(" --null--");
				return;
			}

			if (datatypes.Length == 0)
			{
				Console.WriteLine(" --empty--");
				return;
			}

			for (int i = 0; i < datatypes.Length; i++) Console.Write(" " + datatypes[i]);

			Console.Write("\n");
		}
	}
}
