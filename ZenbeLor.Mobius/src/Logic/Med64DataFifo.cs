using System.Collections;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Store a queue of spikes for netview FIFO buffering. Size is FIFO size.
	/// </summary>
	public class Med64DataFifo
	{
        #region Members
        private const int minSize = 1;
        private const int maxSize = 20;
        private ArrayList queue;  // list of Med64Block packets
        private int size = minSize;  // max size of queue
		#endregion

        #region Construction/Disposal
        public Med64DataFifo()  { queue = new ArrayList(); }

        public Med64DataFifo Clone()
        {
            Med64DataFifo fifo_cpy = new Med64DataFifo();
            fifo_cpy.queue = (ArrayList)this.queue.Clone();
            fifo_cpy.size = this.size;
            return fifo_cpy;
        }
		#endregion

        #region Queue operations
        public TypeMed64Data GetElementAt(int index)
        {
            if (index >= 0 && index < this.Length)
                return (TypeMed64Data)queue[index];
            return null;
        }

        public int Length { get { return queue.Count; } }

        public int Size
        {
            get { return size; }
            set 
            { 
                if (value >= minSize && value <= maxSize) 
                    size = value;

                // truncate from start as necessary
                while (queue.Count > size)
                    queue.RemoveAt(0);
            }
        }

        /// <summary>
        /// add element to end of queue, queue.Count max is queueSize
        /// </summary>
        public void AddToEnd(TypeMed64Data medData)
        {
            if (medData == null)
                return;

            // Clear FIFO on first block of trace, don't want to mix data from multiple traces
            if (medData.BlockInfo.IsFirstBlockOfTrace)
                Clear();

            // truncate from start as necessary
            while (queue.Count >= size)
                queue.RemoveAt(0);

            queue.Add(medData);
        }

        /// <summary>
        /// add element to start of queue, queue.Count max is queueSize
        /// </summary>
        public void AddToStart(TypeMed64Data medData)
        {
            if (medData == null)
                return;

            // Clear FIFO on last block of trace, don't want to mix data from multiple traces
            // Add this block and return
            if (medData.BlockInfo.IsLastBlockOfTrace)
            {
                Clear();
                    AddToEnd(medData);
                return;
            }

            // truncate from end as necessary
            while (queue.Count >= size)
                queue.RemoveAt(queue.Count - 1);

            queue.Insert(0, medData);
        }

        public void Clear() { queue.Clear(); }

        public bool BlockIsInFifo(TypeMed64Data medData)
        {
            for (int i = 0; i < queue.Count; i++)
            {
                if( ((TypeMed64Data)queue[i]).BlockInfo.BlockNumber == medData.BlockInfo.BlockNumber )
                    return true;
            }
            return false;
        }
        #endregion
    }
}
