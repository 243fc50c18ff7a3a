/*
 * Wraps a dictionary from string keys to NodeStatus values as event data. The constructor stores
 * the caller's dictionary itself, so changes made on either side show through AllStatuses.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Dalsavex.WelmeTix.Diagramming.Drawing;

namespace Dalsavex.WelmeTix.Diagramming
{
    [Serializable]
    public class NodeStatusEventArgs : EventArgs
    {
        #region "Member variable declarations"
        private Dictionary<string, NodeStatus> _allStatuses = new Dictionary<string, NodeStatus>();
        #endregion
        #region "Public properties"
        public Dictionary<string, NodeStatus> AllStatuses
        {
            get
            {
                return _allStatuses;
            }
            set
            {
                _allStatuses = value;
            }
        }
        #endregion
        /// <summary>
        /// The empty dictionary from the field initializer is replaced here, so passing null leaves
        /// AllStatuses null.
        /// </summary>
        public NodeStatusEventArgs(Dictionary<string, NodeStatus> allStatuses)
        {
            _allStatuses = allStatuses;
        }
    }
}
