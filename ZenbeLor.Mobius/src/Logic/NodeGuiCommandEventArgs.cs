/*
 * Carries an integer key and a command kind from the Type enumeration as event data; both are
 * fixed at construction and exposed read-only.
 */
using System;

namespace ZenbeLor.Mobius.Logic
{
    public class NodeGuiCommandEventArgs : EventArgs
    {
        #region Type enumeration

        public enum Type
        {
            /// <summary>
            /// Select is pinned to zero, so a default Type value means Select; Delete and
            /// CustomName follow as 1 and 2.
            /// </summary>
            Select = 0,
            Delete,
            CustomName,
        }

        #endregion

        #region Fields

        private readonly int hashKey;
        private readonly Type type;

        #endregion
        
        #region Constructor

        public NodeGuiCommandEventArgs(int hashKey, Type type)
        {
            this.hashKey = hashKey;
            this.type = type;
        }

        #endregion

        #region Public Properties

        public int HashKey
        {
            get { return hashKey; }
        }
        
        public Type CommandType
        {
            get { return type; }
        }

        #endregion
    }
}
