/*
 * Holds the state of one diagram node as a serializable set of properties. It covers image, text,
 * position, colors, size, line and drag settings, and two lists of string IDs that link it to
 * other nodes. The constructor fills identity, text, position and the two ID lists; every other
 * field keeps its initializer or type default until a property is set. RemoveAllParent and
 * RemoveAllChild empty those lists in place, so anyone holding the same list object sees the
 * change.
 */
using System;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Drawing;

namespace Dalsavex.WelmeTix.Diagramming
{
    /// <summary>
    /// [Serializable] lets the runtime formatters write out every field of the node, including both
    /// ID lists.
    /// </summary>
    [Serializable]
    public class DiagramNode
    {

        #region "Member variable declarations"
        private string _imageUrl;
        private string _nodeText;
        private string _nodeDescription;
        /// <summary>
        /// The int identifier is kept separately from the string _nodeID; nothing in this class
        /// compares or links the two.
        /// </summary>
        private int _nodeUniqueIdentifier;
        private string _nodeID;
        private int _xPos;
        private int _yPos;
        /// <summary>
        /// _parentOfIds and _childOfIds refer to the list objects the caller supplied, not copies,
        /// and the properties return and replace those same objects.
        /// </summary>
        private List<string> _parentOfIds;
        private List<string> _childOfIds;
        /// <summary>
        /// Width and Height are not set by the constructor, so they stay at the default Unit value
        /// until assigned.
        /// </summary>
        private Unit _width;
        private Unit _height;
        /// <summary>
        /// The three colors likewise start as default(Color), which equals Color.Empty, until a
        /// property assigns them.
        /// </summary>
        private Color _backColor;
        private Color _foreColor;
        private Color _borderColor;
        private string _detailsButtonText;
        private string _deleteNodeCssClass;
        #endregion

        #region "Public properties"
        public string ImageUrl
        {
            get
            {
                return _imageUrl;
            }
            set
            {
                _imageUrl = value;
            }
        }
        public string NodeText
        {
            get
            {
                return _nodeText;
            }
            set
            {
                _nodeText = value;
            }
        }
        public string NodeDescription
        {
            get
            {
                return _nodeDescription;
            }
            set
            {
                _nodeDescription = value;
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
        public int XPos
        {
            get
            {
                return _xPos;
            }
            set
            {
                _xPos = value;
            }
        }
        public int YPos
        {
            get
            {
                return _yPos;
            }
            set
            {
                _yPos = value;
            }
        }
        /// <summary>
        /// The setter swaps in a different list object; a later RemoveAllParent clears that new
        /// list, not the old one.
        /// </summary>
        public List<string> ParentOfIds
        {
            get
            {
                return _parentOfIds;
            }
            set
            {
                _parentOfIds = value;
            }
        }
        public List<string> ChildOfIds
        {
            get
            {
                return _childOfIds;
            }
            set
            {
                _childOfIds = value;
            }
        }
        public Unit Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }
        public Unit Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }
        public Color BackColor
        {
            get
            {
                return _backColor;
            }
            set
            {
                _backColor = value;
            }
        }
        public Color ForeColor
        {
            get
            {
                return _foreColor;
            }
            set
            {
                _foreColor = value;
            }
        }
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
            }
        }
        public string DetailsButtonText
        {
            get
            {
                return _detailsButtonText;
            }
            set
            {
                _detailsButtonText = value;
            }
        }
        public string DeleteNodeCssClass
        {
            get
            {
                return _deleteNodeCssClass;
            }
            set
            {
                _deleteNodeCssClass = value;
            }
        }

        #endregion
        #region "Member variable declarations"
        /// <summary>
        /// The constructor never touches this second group of fields, so a node carries the empty
        /// string, -1 and Undefined values until a caller sets the matching property.
        /// </summary>
        private string _nodeLineColor = "";
        private int _nodeLinePixelWidth = -1;
        private LineType _nodeLineType = LineType.Undefined;
        private LineDecoration _nodeLineDecoration = LineDecoration.Undefined;
        private bool _lockChildrenToXPlaneOnDrag = false;
        private bool _lockChildrenToYPlaneOnDrag = false;
        private bool _autoSnapChildrenBelow = false;
        private TextPosition _textPlacement = TextPosition.BelowImage;
        /// <summary>
        /// Dragging and both line-drawing flags start enabled, while the child plane locks and auto
        /// snap start disabled.
        /// </summary>
        private bool _draggingEnabled = true;
        private bool _drawParentLines = true;
        private bool _drawChildLines = true;
        #endregion
        #region "Public properties"
        public string NodeLineColor
        {
            get	{ return _nodeLineColor; }
            set
            {
                _nodeLineColor = value; 
            }
        }
        public int NodeLinePixelWidth
        {
            get { return _nodeLinePixelWidth; }
            set
            {
                _nodeLinePixelWidth = value;
            }
        }
        public LineType NodeLineType
        {
            get	{ return _nodeLineType; }
            set
            {
                _nodeLineType = value; 
            }
        }
        public LineDecoration NodeLineDecoration
        {
            get { return _nodeLineDecoration; }
            set
            {
                _nodeLineDecoration = value;
            }
        }
        public bool LockChildrenToXPlaneOnDrag
        {
            get { return _lockChildrenToXPlaneOnDrag; }
            set
            {
                _lockChildrenToXPlaneOnDrag = value;
            }
        }
        public bool LockChildrenToYPlaneOnDrag
        {
            get { return _lockChildrenToYPlaneOnDrag; }
            set
            {
                _lockChildrenToYPlaneOnDrag = value;
            }
        }
        public bool AutoSnapChildrenBelow
        {
            get { return _autoSnapChildrenBelow; }
            set
            {
                _autoSnapChildrenBelow = value;
            }
        }
        public TextPosition TextPlacement
        {
            get { return _textPlacement; }
            set
            {
                _textPlacement = value;
            }
        }
        public bool DraggingEnabled
        {
            get { return _draggingEnabled; }
            set
            {
                _draggingEnabled = value;
            }
        }
        public bool DrawParentLines
        {
            get { return _drawParentLines; }
            set
            {
                _drawParentLines = value;
            }
        }
        public bool DrawChildLines
        {
            get { return _drawChildLines; }
            set
            {
                _drawChildLines = value;
            }
        }
        #endregion

        /// <summary>
        /// dependencyName and dependencyDescription become NodeText and NodeDescription, and
        /// parentOf and childOf become ParentOfIds and ChildOfIds. Both lists are stored as given,
        /// so a null list stays null.
        /// </summary>
        public DiagramNode(string imageUrl, string dependencyName, string dependencyDescription, string nodeID, int nodeUniqueIdentifier, int xPos, int yPos, List<string> parentOf, List<string> childOf)
        {
            _imageUrl = imageUrl;
            _xPos = xPos;
            _yPos = yPos;
            _nodeUniqueIdentifier = nodeUniqueIdentifier;
            _nodeText = dependencyName;
            _nodeDescription = dependencyDescription;
            _nodeID = nodeID;
            _childOfIds = childOf;
            _parentOfIds = parentOf;
        }
        /// <summary>
        /// Clears the parent list in place rather than replacing it, so the caller who passed that
        /// list to the constructor sees it empty too. If the list is null, Clear throws
        /// NullReferenceException.
        /// </summary>
        public void RemoveAllParent()
        {
            _parentOfIds.Clear();
        }
        /// <summary>
        /// Works like RemoveAllParent for the child list: it empties the shared list object in
        /// place and throws NullReferenceException when the list is null.
        /// </summary>
        public void RemoveAllChild()
        {
            _childOfIds.Clear();
        }
    }
}
