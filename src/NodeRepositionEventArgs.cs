using System;

namespace Dalsavex.WelmeTix.Diagramming
{
    /// <summary>
    /// Marked serializable, so every field has to stay serializable.
    /// </summary>
    [Serializable()]
    public class NodeRepositionEventArgs : System.EventArgs
    {
        private int _x;
        private int _y;
        private string _nodeName;
        private int _nodeUniqueIdentifier;
        #region Properties
        /// <summary>
        /// The direction the node is to be shifted on the x-axis
        /// </summary>
        public int X
        {
            get { return _x; }
            set { _x = value; }
        }
        /// <summary>
        /// The direction the node is to be shifted on the y-axis
        /// </summary>
        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }
        /// <summary>
        /// The name of the node
        /// </summary>
        public string NodeName
        {
            get { return _nodeName; }
            set { _nodeName = value; }
        }
        /// <summary>
        /// The unique id of the node
        /// </summary>
        public int NodeUniqueIdentifier
        {
            get { return _nodeUniqueIdentifier; }
            set { _nodeUniqueIdentifier = value; }
        }
        #endregion
        #region Ctor
        /// <summary>
        /// The arguments come in the order name, unique id, x, y, which differs from the order the
        /// properties are declared in. Passing them in the wrong order would silently mix up the
        /// two ints.
        /// </summary>
        public NodeRepositionEventArgs(string nodeName, int nodeUniqueIdentifier, int x, int y)
        {
            _nodeName = nodeName;
            _nodeUniqueIdentifier = nodeUniqueIdentifier;
            _x = x;
            _y = y;
        }
        #endregion

    }
}
