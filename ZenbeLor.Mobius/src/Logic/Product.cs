using System;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// A product exposes a certain datatype, or is able
    /// to send a certain datatype over the subscription
    /// network.
    /// </summary>
    /// <remarks>
    /// It corresponds to an "emit" entry in the
    /// node definition language (NDL).
    /// </remarks>
    public class Product
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="datatype"></param>
        /// <param name="isMulticaster"></param>
        public Product(string datatype, bool isMulticaster)
        {
            this.datatype = datatype;
            this.isMulticaster = isMulticaster;
            this.isUsed = false;
        }
        
        /// <summary>
        /// Copy ctor.
        /// </summary>
        /// <param name="p"></param>
        public Product(Product p)
        {
            this.datatype = p.datatype;
            this.isMulticaster = p.isMulticaster;
            this.isUsed = p.isUsed;
        }

        public string Datatype
        {
            get { return datatype; }
        }

        public bool IsMulticaster
        {
            get { return isMulticaster; }
        }

        public bool IsAvailable
        {
            get { return IsMulticaster || (isUsed==false); }
        }

        public void MarkUsed()
        {
            isUsed = true;
        }

        public void MarkUnused()
        {
            isUsed = false;
        }

        public void PrintOnConsole()
        {
            Console.WriteLine("Datatype: {0}", this.Datatype);
            Console.WriteLine(String.Format("IsMulticaster: {0}", this.IsMulticaster.ToString()));
            Console.WriteLine(String.Format("IsAvailable: {0}", this.IsAvailable.ToString()));
        }
        
        #region Private members
        private readonly string datatype;
        private readonly bool isMulticaster;
        private bool isUsed;
        #endregion
    }
}
