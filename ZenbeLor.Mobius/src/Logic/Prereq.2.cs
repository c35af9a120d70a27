/*
 * Models one prerequisite: fixed flags and a list of accepted datatype strings, plus a met/unmet
 * state that records which producer node satisfied it. The state moves only through MarkAsMet and
 * MarkAsUnmet, and the producer id is non-null exactly while the prerequisite is met.
 */
using System;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class Prereq
    {
        private readonly bool isOptional;
        private readonly bool isExclusiveReceiver;
        private readonly string[] datatypes;
        private bool isMet;
        private string producerNodeId;

        /// <summary>
        /// Matching uses string ==, so it is an exact, case-sensitive ordinal match; a null
        /// datatypes array gives false.
        /// </summary>
        public bool HasDatatype(string datatype)
        {
            if (datatypes == null) {
                return false;
            }
            for (int i = 0; i < datatypes.Length; ++i) {
                if (datatypes[i] == datatype) {
                    return true;
                }
            }
            return false;
        }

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

        public Prereq(bool isOptional, bool isExclusiveReceiver, string[] datatypes)
        {
            this.isOptional = isOptional;
            this.isExclusiveReceiver = isExclusiveReceiver;
            // The clone keeps later edits to the caller's array from changing this prerequisite; a
            // null argument throws here.
            this.datatypes = (string[])datatypes.Clone();
            this.isMet = false;
            this.producerNodeId = null;
        }

        /// <summary>
        /// The copy also carries over the met state and producer, so copying a met prerequisite
        /// yields a met one.
        /// </summary>
        public Prereq(Prereq p)
        {
            this.isOptional = p.IsOptional;
            this.isExclusiveReceiver = p.IsExclusiveReceiver;
            this.datatypes = (string[])p.datatypes.Clone();
            this.isMet = p.IsMet;
            this.producerNodeId = p.ProducerNodeId;
        }

        /// <summary>
        /// The first non-null producer wins: a repeat call or a null id is logged through
        /// PDebug.Tag and ignored, so switching producers needs MarkAsUnmet first.
        /// </summary>
        public void MarkAsMet(string producerNodeId)
        {
            if (isMet == true) {
                PDebug.Tag(this, "Trying to meet a met prereq");
                return;
            }
            if (producerNodeId == null) {
                PDebug.Tag(this, "producerNodeId is null");
                return;
            }
            isMet = true;
            this.producerNodeId = producerNodeId;
        }

        /// <summary>
        /// Both fields are cleared together, keeping a null producer paired with the unmet state.
        /// </summary>
        public void MarkAsUnmet()
        {
            isMet = false;
            producerNodeId = null;
        }

        /// <summary>
        /// Writes one line per flag, then the datatypes space-separated on a single line.
        /// </summary>
        public void PrintOnConsole()
        {
            Console.WriteLine(string.Format("IsMet: {0}", IsMet.ToString()));
            Console.WriteLine(string.Format("IsOptional: {0}", IsOptional.ToString()));
            Console.WriteLine(string.Format("IsExclusiveReceiver: {0}", IsExclusiveReceiver.ToString()));
            Console.Write("Datatypes:");
            if (datatypes == null) {
                Console.WriteLine(" --null--");
                return;
            }
            if (datatypes.Length == 0) {
                Console.Write(" --empty--");
                return;
            }
            for (int i = 0; i < datatypes.Length; ++i) {
                Console.Write(" " + datatypes[i]);
            }
            Console.Write("\n");
        }
    }
}
