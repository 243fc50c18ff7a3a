/*
 * Holds the reported state of one diagram node: two identifiers, its current position, an optional
 * destination and speed, and separate lists of error, warning and info messages. The constructor
 * sets only the identifiers and the current position; destination and speed keep their -1 defaults
 * until assigned. The Has* properties are computed on each read from the lists and the destination
 * coordinates.
 */
using System;
using System.Collections.Generic;

namespace Dalsavex.WelmeTix.Diagramming.Drawing
{
    [Serializable()]
    public class NodeStatus
    {
        private string _nodeId = "";
        private string _uniqueNodeId = "";
        /// <summary>
        /// A value of -1 marks a coordinate or speed that has not been set; HasMoveInstructions
        /// relies on the destination coordinates keeping this value.
        /// </summary>
        private int _xPosCurrent = -1;
        private int _yPosCurrent = -1;
        private int _xPosDestination = -1;
        private int _yPosDestination = -1;
        public int _speedOfMove = -1;
        private List<string> _errors = new List<string>();
        private List<string> _warnings = new List<string>();
        private List<string> _info = new List<string>();

        public string NodeId
        {
            get { return _nodeId; }
            set { _nodeId = value; }
        }
        public string UniqueNodeId
        {
            get { return _uniqueNodeId; }
            set { _uniqueNodeId = value; }
        }
        public int XPosCurrent
        {
            get { return _xPosCurrent; }
            set { _xPosCurrent = value; }
        }
        public int YPosCurrent
        {
            get { return _yPosCurrent; }
            set { _yPosCurrent = value; }
        }
        public int XPosDestination
        {
            get { return _xPosDestination; }
            set { _xPosDestination = value; }
        }
        public int YPosDestination
        {
            get { return _yPosDestination; }
            set { _yPosDestination = value; }
        }
        public int SpeedOfMove
        {
            get { return _speedOfMove; }
            set { _speedOfMove = value; }
        }
        public bool HasErrors
        {
            get { return (_errors.Count > 0); }
        }
        public bool HasWarnings
        {
            get { return (_warnings.Count > 0); }
        }
        public bool HasInfo
        {
            get { return (_info.Count > 0); }
        }
        public bool HasMoveInstructions
        {
            // True when either destination coordinate has been set to 0 or more. For example,
            // XPosDestination = 40 with YPosDestination left at -1 still counts as a move
            // instruction.
            get { return (_xPosDestination > -1 || _yPosDestination > -1); }
        }
        /// <summary>
        /// The setters swap out the whole list, so assigning null makes the matching Has* property
        /// throw a NullReferenceException when it reads Count.
        /// </summary>
        public List<string> Errors
        {
            get { return _errors; }
            set { _errors = value; }
        }
        public List<string> Warnings
        {
            get { return _warnings; }
            set { _warnings = value; }
        }
        public List<string> Info
        {
            get { return _info; }
            set { _info = value; }
        }

        public NodeStatus(string nodeId, string uniqueNodeId, int xPosCurrent, int yPosCurrent)
        {
            _nodeId = nodeId;
            _uniqueNodeId = uniqueNodeId;
            _xPosCurrent = xPosCurrent;
            _yPosCurrent = yPosCurrent;
        } 
    }
}
