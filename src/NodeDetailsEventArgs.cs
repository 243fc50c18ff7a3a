/*
 * Carries the details of one node as event data. It holds the node's ID, name and unique number, a
 * log split into entries, and dialogue, navigation and script settings that any code holding the
 * object can fill in. The constructor sets only the identity and the log. The other fields start
 * as empty strings, 300-pixel sizes and empty script lists, and every property can be replaced
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Dalsavex.WelmeTix.Diagramming.Drawing;

namespace Dalsavex.WelmeTix.Diagramming
{
    /// <summary>
    /// [Serializable] covers the log, both script lists and the Unit sizes along with the strings.
    /// </summary>
    [Serializable]
    public class NodeDetailsEventArgs : EventArgs
    {
        #region "Member variable declarations"
        private string _nodeID = "";
        private string _nodeName = "";
        private int _nodeUniqueIdentifier;
        /// <summary>
        /// _log starts as an empty list so the constructor can append to it directly.
        /// </summary>
        private List<string> _log = new List<string>();
        private string _modalDialogueHtmlToDisplay = "";
        private string _navigateUrl = "";
        /// <summary>
        /// Both dialogue sizes default to 300 pixels unless a setter changes them.
        /// </summary>
        private Unit _modalDialogueWidth = Unit.Pixel(300);
        private Unit _modalDialogueHeight = Unit.Pixel(300);
        /// <summary>
        /// The script lists start empty rather than null, so callers can iterate over them or add
        /// to them without a check unless a setter has stored null.
        /// </summary>
        private List<string> _scriptsToExecuteOnModalWindowClose = new List<string>();
        private List<string> _scriptsToExecuteOnModalWindowShown = new List<string>();
        #endregion
        #region "Public properties"
        public string NodeID
        {
            get
            {
                return _nodeID;
            }
            set
            {
                _nodeID = value;
            }
        }
        public int NodeUniqueIdentifier
        {
            get
            {
                return _nodeUniqueIdentifier;
            }
            set
            {
                _nodeUniqueIdentifier = value;
            }
        }
        public string NodeName
        {
            get
            {
                return _nodeName;
            }
            set
            {
                _nodeName = value;
            }
        }
        public List<string> Log
        {
            get
            {
                return _log;
            }
            // The setter replaces the list object itself, which drops the entries the constructor
            // split out unless the new list contains them.
            set
            {
                _log = value;
            }
        }
        public string ModalDialogueHtmlToDisplay
        {
            get
            {
                return _modalDialogueHtmlToDisplay;
            }
            set
            {
                _modalDialogueHtmlToDisplay = value;
            }
        }
        public string NavigateUrl
        {
            get
            {
                return _navigateUrl;
            }
            set
            {
                _navigateUrl = value;
            }
        }
        public Unit ModalDialogueWidth
        {
            get
            {
                return _modalDialogueWidth;
            }
            set
            {
                _modalDialogueWidth = value;
            }
        }
        public Unit ModalDialogueHeight
        {
            get
            {
                return _modalDialogueHeight;
            }
            set
            {
                _modalDialogueHeight = value;
            }
        }
        public List<string> ScriptsToExecuteOnModalWindowClose
        {
            get
            {
                return _scriptsToExecuteOnModalWindowClose;
            }
            set
            {
                _scriptsToExecuteOnModalWindowClose = value;
            }
        }
        public List<string> ScriptsToExecuteOnModalWindowShown
        {
            get
            {
                return _scriptsToExecuteOnModalWindowShown;
            }
            set
            {
                _scriptsToExecuteOnModalWindowShown = value;
            }
        }
        #endregion
        public NodeDetailsEventArgs(string nodeID, string nodeName, int nodeUniqueIdentifier, string log)
        {
            // Regex.Split with the pattern ## splits on each literal double hash, because # has no
            // special meaning in this pattern. For example, a##b##c gives three entries, a## gives
            // a and an empty entry, an empty log gives one empty entry, and a null log throws
            // ArgumentNullException.
            string[] logs = Regex.Split(log, "##");
            // Entries are appended in order, empty ones included, so Log.Count is the number of ##
            // separators plus one.
            foreach (string entry in logs)
                _log.Add(entry);

            _nodeID = nodeID;
            _nodeName = nodeName;
            _nodeUniqueIdentifier = nodeUniqueIdentifier;
        }
    }
}
