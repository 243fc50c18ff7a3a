/*
 * Builds one draggable diagram node as an ASP.NET composite control whose settings live in
 * ViewState, with line styling falling back to the parent DiagramContainer. On non-callback
 * requests CreateChildControls appends the node's drag script and hidden line images to builders
 * shared on that container and builds the details button. Render writes nothing; ToString produces
 * the markup and reads that button, so it must follow CreateChildControls. Client actions return
 * as callbacks: RaiseCallbackEvent decodes a one-digit type plus data and raises the container's
 * node event, and GetCallbackResult replies from the event args it kept.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net;
using System.IO;
using System.Drawing;

namespace Dalsavex.WelmeTix.Diagramming
{
    /// <summary>
    /// The designer puts the registered tag prefix in place of {0} when the control is dropped from
    /// the toolbox.
    /// </summary>
    [System.Web.UI.ToolboxData("<{0}:DiagramNode runat=server></{0}:DiagramNode>")]
    internal class InternalDiagramNode : System.Web.UI.WebControls.CompositeControl, System.Web.UI.ICallbackEventHandler, System.Web.UI.INamingContainer
    {
        /// <summary>
        /// Set in RaiseCallbackEvent and read back in GetCallbackResult, so whatever the
        /// container's event handlers write onto these args becomes the callback reply.
        /// </summary>
        private NodeDetailsEventArgs nodeDoubleClicked;
        private NodeDetailsEventArgs nodeDetailsClicked;
        private NodeDetailsEventArgs nodeDeleteClicked;

        /// <summary>
        /// Non-null only after a non-callback CreateChildControls with a non-empty
        /// DetailsButtonText; ToString renders it.
        /// </summary>
        private HtmlButton detailsButton;

        /// <summary>
        /// The cast throws InvalidCastException if the parent is not a DiagramContainer, as every
        /// other Parent cast here does.
        /// </summary>
        private string uid { get { return ((DiagramContainer)Parent).UniqueDiagramIdentifier; } }
        #region Public Properties
        /// <summary>
        /// Defaults to -1 when unset; it is appended to the double-click callback argument and
        /// passed in every event args object.
        /// </summary>
        public virtual int NodeUniqueIdentifier
        {
            get
            {
                if (ViewState["_nodeUniqueIdentifier"] != null)
                    return (int)ViewState["_nodeUniqueIdentifier"];
                else
                    return -1;
            }
            set { ViewState["_nodeUniqueIdentifier"] = value; }
        }
        /// <summary>
        /// Either this flag or LockChildrenToYPlaneOnDrag adds the drawLockedNodes call to onDrag
        /// and the SetInitPositionForAllChildren call to onDragEnd.
        /// </summary>
        public virtual bool LockChildrenToXPlaneOnDrag
        {
            get
            {
                if (ViewState["_lockChildrenToXPlaneOnDrag"] == null)
                    return false;
                else
                    return (bool)ViewState["_lockChildrenToXPlaneOnDrag"];
            }
            set { ViewState["_lockChildrenToXPlaneOnDrag"] = value; }
        }
        /// <summary>
        /// Stored under the key _lockParentToYPlaneOnDrag, so that key and this property always
        /// hold the same value.
        /// </summary>
        public virtual bool LockChildrenToYPlaneOnDrag
        {
            get
            {
                if (ViewState["_lockParentToYPlaneOnDrag"] == null)
                    return false;
                else
                    return (bool)ViewState["_lockParentToYPlaneOnDrag"];
            }
            set { ViewState["_lockParentToYPlaneOnDrag"] = value; }
        }
        /// <summary>
        /// Written to the hidden SnapChildrenBelow div and passed to drawLockedNodes. In
        /// CreateChildControls a linked node with this flag set keeps its own parent IDs, or
        /// itself, out of the lock dependency lists.
        /// </summary>
        public virtual bool AutoSnapChildrenBelow
        {
            get
            {
                if (ViewState["_autoSnapChildrenBelow"] == null)
                    return false;
                else
                    return (bool)ViewState["_autoSnapChildrenBelow"];
            }
            set { ViewState["_autoSnapChildrenBelow"] = value; }
        }
        /// <summary>
        /// The ?? covers an unset entry; BelowImage is the default.
        /// </summary>
        public TextPosition TextPlacement
        {
            get { return (TextPosition)(ViewState["_textPlacement"] ?? TextPosition.BelowImage); }
            set { ViewState["_textPlacement"] = value; }
        }
        /// <summary>
        /// Defaults to true; false drops the Drag.init call and gives the node a pointer cursor
        /// instead of a move cursor.
        /// </summary>
        public bool DraggingEnabled
        {
            get { return (bool)(ViewState["_draggingEnabled"] ?? true); }
            set { ViewState["_draggingEnabled"] = value; }
        }
        /// <summary>
        /// Defaults to true; adds the drawParentLine call to onDrag and is also written to the
        /// hidden DrawParentLines div.
        /// </summary>
        public bool DrawParentLines
        {
            get { return (bool)(ViewState["_drawParentLines"] ?? true); }
            set { ViewState["_drawParentLines"] = value; }
        }
        /// <summary>
        /// Defaults to true; adds the drawChildLine call to onDrag and is also written to the
        /// hidden DrawChildLines div.
        /// </summary>
        public bool DrawChildLines
        {
            get { return (bool)(ViewState["_drawChildLines"] ?? true); }
            set { ViewState["_drawChildLines"] = value; }
        }
        /// <summary>
        /// Pixel offset written as the node div's left style; 0 when unset.
        /// </summary>
        public virtual int XPos
        {
            get
            {
                if (ViewState["_xPos"] != null)
                    return (int)ViewState["_xPos"];
                else
                    return 0;
            }
            set { ViewState["_xPos"] = value; }
        }
        /// <summary>
        /// Pixel offset written as the node div's top style; 0 when unset.
        /// </summary>
        public virtual int YPos
        {
            get
            {
                if (ViewState["_yPos"] != null)
                    return (int)ViewState["_yPos"];
                else
                    return 0;
            }
            set { ViewState["_yPos"] = value; }
        }
        /// <summary>
        /// With BelowImage an empty URL still writes an img tag; with CenteredOnImage an empty URL
        /// skips the whole image block.
        /// </summary>
        public virtual string NodeImageUrl
        {
            get
            {
                if (ViewState["_nodeImageUrl"] != null)
                    return ViewState["_nodeImageUrl"].ToString();
                else
                    return "";
            }
            set { ViewState["_nodeImageUrl"] = value; }
        }
        /// <summary>
        /// Empty means no delete element is rendered.
        /// </summary>
        public virtual string DeleteNodeCssClass
        {
            get
            {
                if (ViewState["_deleteNodeCssClass"] == null)
                    return "";
                else
                    return ViewState["_deleteNodeCssClass"].ToString();
            }
            set { ViewState["_deleteNodeCssClass"] = value; }
        }
        /// <summary>
        /// Empty means no details button is built or rendered.
        /// </summary>
        public virtual string DetailsButtonText
        {
            get
            {
                if (ViewState["_detailsButtonText"] == null)
                    return "";
                else
                    return ViewState["_detailsButtonText"].ToString();
            }
            set { ViewState["_detailsButtonText"] = value; }
        }
        /// <summary>
        /// Undefined until RaiseCallbackEvent sets it; GetCallbackResult picks its reply from this
        /// value.
        /// </summary>
        public virtual CallBackType LastCallbackType
        {
            get
            {
                if (ViewState["_lastCallBackType"] == null)
                    return CallBackType.Undefined;
                else
                    return (CallBackType)ViewState["_lastCallBackType"];
            }
            set { ViewState["_lastCallBackType"] = value; }
        }
        /// <summary>
        /// Empty hides both text divs.
        /// </summary>
        public virtual string NodeText
        {
            get
            {
                if (ViewState["_nodeText"] != null) { return ViewState["_nodeText"].ToString(); } else { return ""; }
            }
            set
            {
                ViewState["_nodeText"] = value;
            }
        }
        public virtual string NodeDescription
        {
            get
            {
                if (ViewState["_nodeDescription"] != null) { return ViewState["_nodeDescription"].ToString(); } else { return ""; }
            }
            set
            {
                ViewState["_nodeDescription"] = value;
            }
        }
        /// <summary>
        /// Used unescaped as the node div's id, as the prefix of the hidden div ids and inside the
        /// JavaScript variable name drag+NodeID, so it must be valid in both an HTML id and a
        /// script identifier.
        /// </summary>
        public virtual string NodeID
        {
            get
            {
                if (ViewState["_nodeID"] != null)
                    return ViewState["_nodeID"].ToString();
                else
                    return "";
            }
            set { ViewState["_nodeID"] = value; }
        }
        /// <summary>
        /// Get the PArentOf NodeIds
        /// </summary>
        internal virtual List<string> ParentOfIds
        {
            get
            {
                // Each read merges in reverse links: any node in AllNodes whose ChildOfIds holds
                // this NodeID is appended to the stored list, which changes ViewState. If node B's
                // ChildOfIds holds "A", reading A.ParentOfIds adds "B" once, and later reads find
                // it and add nothing. When no list is stored, a fresh empty list comes back and no
                // merge happens.
                if (ViewState["_parentOfIds"] != null)
                {
                    //We are pulling through relationships from the other side
                    List<DiagramNode> parentChildRelations = ((DiagramContainer)Parent).AllNodes.FindAll(dn => dn.ChildOfIds.Contains(NodeID));
                    List<string> parents = (List<string>)ViewState["_parentOfIds"];
                    foreach (DiagramNode dn in parentChildRelations) if (!parents.Contains(dn.NodeID)) parents.Add(dn.NodeID);
                    return (List<string>)ViewState["_parentOfIds"];
                }
                else
                    return new List<string>();
            }
            set { ViewState["_parentOfIds"] = value; }
        }

        /// <summary>
        /// Adds a node to this nodes list of parents 
        /// by adding its node id to ParentOfIds
        /// </summary>
        /// <param name="node">node to add to parent list</param>
        public void AddNode(InternalDiagramNode node)
        {
            // A node with no stored list gets one first, as the getters hand back a throwaway
            // list then and the added ID would be lost.
            if (ViewState["_parentOfIds"] == null) ParentOfIds = new List<string>();
            if (node.ViewState["_childOfIds"] == null) node.ChildOfIds = new List<string>();
            // The link is kept on both sides, so this node becomes the parent of node. Nothing
            // checks for duplicates, so adding the same node twice stores its ID twice in each
            // list.
            ParentOfIds.Add(node.NodeID);
            node.ChildOfIds.Add(this.NodeID);
        }
        /// <summary>
        /// Get the ChildOf NodeIds
        /// </summary>
        internal virtual List<string> ChildOfIds
        {
            get
            {
                // Mirrors ParentOfIds: nodes whose ParentOfIds holds this NodeID are appended to
                // the stored list on each read. With no stored list, the result is an empty
                // throwaway list.
                if (ViewState["_childOfIds"] != null)
                {
                    //We are pulling through relationships from the other side
                    List<DiagramNode> childParentRelations = ((DiagramContainer)Parent).AllNodes.FindAll(dn => dn.ParentOfIds.Contains(this.NodeID));
                    List<string> children = (List<string>)ViewState["_childOfIds"];
                    foreach (DiagramNode dn in childParentRelations) if (!children.Contains(dn.NodeID)) children.Add(dn.NodeID);
                    return (List<string>)ViewState["_childOfIds"];
                }
                else
                    return new List<string>();
            }
            set { ViewState["_childOfIds"] = value; }
        }

        /// <summary>
        /// Null or an empty string falls back to the container's GlobalLineColor, so setting ""
        /// returns the node to the global color.
        /// </summary>
        public string NodeLineColor
        {
            get
            {
                if (ViewState["_nodeLineColor"] == null)
                    return ((DiagramContainer)Parent).GlobalLineColor;
                else if (ViewState["_nodeLineColor"].ToString() == "")
                    return ((DiagramContainer)Parent).GlobalLineColor;
                else
                    return ViewState["_nodeLineColor"].ToString();
            }
            set { ViewState["_nodeLineColor"] = value; }
        }
        /// <summary>
        /// -1 is the sentinel for "use the container's GlobalLinePixelWidth"; unset behaves the
        /// same way.
        /// </summary>
        public int NodeLinePixelWidth
        {
            get
            {
                if (ViewState["_nodeLinePixelWidth"] == null)
                    return ((DiagramContainer)Parent).GlobalLinePixelWidth;
                else if ((int)ViewState["_nodeLinePixelWidth"] == -1)
                    return ((DiagramContainer)Parent).GlobalLinePixelWidth;
                else
                    return (int)ViewState["_nodeLinePixelWidth"];
            }
            set { ViewState["_nodeLinePixelWidth"] = value; }
        }
        /// <summary>
        /// LineType.Undefined or unset falls back to the container's GlobalLineType.
        /// </summary>
        public LineType NodeLineType
        {
            get
            {
                if (ViewState["_nodeLineType"] == null)
                    return ((DiagramContainer)Parent).GlobalLineType;
                else if ((LineType)ViewState["_nodeLineType"] == LineType.Undefined)
                    return ((DiagramContainer)Parent).GlobalLineType;
                else
                    return (LineType)ViewState["_nodeLineType"];
            }
            set { ViewState["_nodeLineType"] = value; }
        }
        /// <summary>
        /// LineDecoration.Undefined or unset falls back to the container's GlobalLineDecoration.
        /// </summary>
        public LineDecoration NodeLineDecoration
        {
            get
            {
                if (ViewState["_nodeLineDecoration"] == null)
                    return ((DiagramContainer)Parent).GlobalLineDecoration;
                else if ((LineDecoration)ViewState["_nodeLineDecoration"] == LineDecoration.Undefined)
                    return ((DiagramContainer)Parent).GlobalLineDecoration;
                else
                    return (LineDecoration)ViewState["_nodeLineDecoration"];
            }
            set { ViewState["_nodeLineDecoration"] = value; }
        }
        #endregion

        #region constructors
        public InternalDiagramNode(string nodeImageUrl, string nodeText, string nodeDescription,
                         string nodeID, int nodeUniqueIdentifier, int xPos, int yPos, List<string> parentOfIds,
                         List<string> childOfIds)
        {
            NodeUniqueIdentifier = nodeUniqueIdentifier;
            NodeImageUrl = nodeImageUrl;
            NodeText = nodeText;
            NodeDescription = nodeDescription;
            NodeID = nodeID;
            XPos = xPos;
            YPos = yPos;

            // Both lists are stored by reference in ViewState, so later getter merges also change
            // the caller's lists. Passing null leaves the getters returning empty lists, until
            // AddNode stores one.
            ParentOfIds = parentOfIds; ChildOfIds = childOfIds;
        }
        #endregion

        #region private methods

        private void populateAllAttachedParentNodes(DiagramNode dnode, ref Dictionary<string, List<string>> allPDependencyIds,
                                                                            ref Dictionary<string, List<string>> allCDependencyIds)
        {
            DiagramNode dn;
            foreach (string pid in dnode.ParentOfIds)
            {
                if (!allPDependencyIds.ContainsKey(dnode.NodeID))
                    allPDependencyIds.Add(dnode.NodeID, new List<string>());

                allPDependencyIds[dnode.NodeID].Add(pid);

                dn = ((DiagramContainer)Parent).AllNodes.Find(node => node.NodeID == pid);
                if (!allPDependencyIds.ContainsKey(dn.NodeID))
                    allPDependencyIds.Add(dn.NodeID, new List<string>());
                if (!allCDependencyIds.ContainsKey(dn.NodeID))
                    allCDependencyIds.Add(dn.NodeID, new List<string>());

                populateAllAttachedChildrenNodes(dn, ref allCDependencyIds, ref allPDependencyIds);
                populateAllAttachedParentNodes(dn, ref allPDependencyIds, ref allCDependencyIds);
            }
        }

        private void populateAllAttachedChildrenNodes(DiagramNode dnode, ref Dictionary<string, List<string>> allCDependencyIds,
                                                                          ref Dictionary<string, List<string>> allPDependencyIds)
        {
            DiagramNode dn;
            foreach (string cid in dnode.ChildOfIds)
            {
                if (!allCDependencyIds.ContainsKey(dnode.NodeID))
                    allCDependencyIds.Add(dnode.NodeID, new List<string>());

                allCDependencyIds[dnode.NodeID].Add(cid);

                dn = ((DiagramContainer)Parent).AllNodes.Find(node => node.NodeID == cid);
                if (!allCDependencyIds.ContainsKey(dn.NodeID))
                    allCDependencyIds.Add(dn.NodeID, new List<string>());
                if (!allPDependencyIds.ContainsKey(dn.NodeID))
                    allPDependencyIds.Add(dn.NodeID, new List<string>());

                populateAllAttachedParentNodes(dn, ref allPDependencyIds, ref allCDependencyIds);
                populateAllAttachedChildrenNodes(dn, ref allCDependencyIds, ref allPDependencyIds);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing during a callback, so callbacks neither touch the container's script and
        /// image builders nor rebuild the details button.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (!Page.IsCallback)
            {
                StringBuilder sb = ((DiagramContainer)Parent).allDragging;
                // Binds the script variable drag+NodeID to the outer div that ToString gives the
                // id NodeID.
                sb.Append("var drag" + NodeID + " = document.getElementById(\"" + NodeID + "\"); ");

                if (DraggingEnabled)
                {
                    // Limits dragging to the container box and uses only Unit.Value, ignoring the
                    // unit type: a 800px by 600px container gives "Drag.init(dragN1, null, 0, 800,
                    // 0, 600); ".
                    sb.Append("Drag.init(drag" + NodeID + ", null, 0, " + ((DiagramContainer)Parent).Width.Value.ToString() + ", 0, " + ((DiagramContainer)Parent).Height.Value.ToString() + "); ");
                }
                //set up parent hidden drag ID's
                string parentIDs = "";

                //set up child hidden drag ID's
                string childIDs = "";

                // Each link adds a hidden line image and an arrow image with ids
                // NodeID+"ParentOf"+pid and that id plus "Arrow", and lowers the shared ZIndex by
                // two. Starting at 1000, the line gets z-index 999, the arrow gets 998 and ZIndex
                // ends at 998, so the next link starts at 997.
                foreach (string pid in ParentOfIds)
                {
                    DiagramContainer container = (DiagramContainer)Parent;
                    container.ZIndex -= 1;
                    parentIDs = parentIDs + pid + " ";

                    container.allParentImages.Append("<img id='" + NodeID + "ParentOf" + pid + "' class='easydiagram_abs' style='visibility:hidden;z-index:" + container.ZIndex + ";'/>" +
                                                "<img id='" + NodeID + "ParentOf" + pid + "Arrow' class='easydiagram_abs' style='visibility:hidden;z-index:" + (container.ZIndex - 1) + ";'/>");

                    container.ZIndex -= 1;
                }

                // Turns "P1 P2 " into "P1,P2"; no links give "". An ID containing a space would be
                // split into two here.
                parentIDs = parentIDs.Trim().Replace(" ", ",");
                // Same scheme as the parent loop, with "ChildOf" in the image ids and the images
                // appended to the container's allChildImages.
                foreach (string cid in ChildOfIds)
                {
                    DiagramContainer container = (DiagramContainer)Parent;
                    container.ZIndex -= 1;
                    childIDs = childIDs + cid + " ";

                    container.allChildImages.Append("<img id='" + NodeID + "ChildOf" + cid + "' class = 'easydiagram_abs' style='visibility:hidden;z-index:" + container.ZIndex + ";'/>" +
                                                  "<img id='" + NodeID + "ChildOf" + cid + "Arrow' class = 'easydiagram_abs' style='visibility:hidden;z-index:" + (container.ZIndex - 1) + ";'/>");

                    container.ZIndex -= 1;
                }

                childIDs = childIDs.Trim().Replace(" ", ",");

                sb.Append(" drag" + NodeID + ".onDrag = function(x, y) { if ( (x * y) % 2 == 0 ) { if (document.getElementById('" + NodeID + "InitPosition').innerHTML == '') { document.getElementById('" + NodeID + "InitPosition').innerHTML = x + ',' + y; } ");
                if (DrawParentLines)
                {
                    sb.Append("drawParentLine('" + NodeID + "','" + parentIDs + "', x, y); ");
                }
                if (DrawChildLines)
                {
                    sb.Append("drawChildLine('" + NodeID + "', '" + childIDs + "', x, y); ");
                }

                //Check for any change to parent/child location
                if (LockChildrenToXPlaneOnDrag || LockChildrenToYPlaneOnDrag)
                {
                    //This parent
                    Dictionary<string, List<string>> allPDependencyIds = new Dictionary<string, List<string>>();
                    Dictionary<string, List<string>> allCDependencyIds = new Dictionary<string, List<string>>();
                    // For each node this one is parent of, the dependency map records that node's
                    // own parent IDs, unless that node snaps, and its child IDs, leaving out
                    // children that snap. Every ID in ParentOfIds and in those ChildOfIds lists
                    // must match a node in AllNodes; otherwise Find returns null and the next
                    // member access throws.
                    foreach (string pid in ParentOfIds)
                    {
                        DiagramNode parentOfNode = ((DiagramContainer)Parent).AllNodes.Find(node => node.NodeID == pid);
                        allPDependencyIds.Add(pid, new List<string>());
                        allCDependencyIds.Add(pid, new List<string>());
                        foreach (string ppid in parentOfNode.ParentOfIds)
                        {
                            if (!parentOfNode.AutoSnapChildrenBelow)
                                allPDependencyIds[pid].Add(ppid);
                        }
                        foreach (string childOfId in parentOfNode.ChildOfIds)
                        {
                            DiagramNode childOfNode = ((DiagramContainer)Parent).AllNodes.Find(node => node.NodeID == childOfId);
                            if (!childOfNode.AutoSnapChildrenBelow)
                                allCDependencyIds[pid].Add(childOfId);
                        }
                    }

                    // Encodes each non-empty list as "key:id,id,~". For example, {"B": ["C","D"]}
                    // becomes "B:C,D,~". Keys with empty lists are left out, and an empty map
                    // gives "".
                    StringBuilder pString = new StringBuilder();
                    foreach (KeyValuePair<string, List<string>> kvp in allPDependencyIds)
                    {
                        if (kvp.Value.Count > 0)
                        {
                            pString.Append(kvp.Key + ":");
                            foreach (string pid in kvp.Value) pString.Append(pid + ",");
                            pString.Append("~");
                        }
                    }
                    string encodedParentIds = "";
                    if (pString.Length > 0)
                    {
                        encodedParentIds = pString.ToString().Trim();
                    }
                    StringBuilder cString = new StringBuilder();
                    foreach (KeyValuePair<string, List<string>> kvp in allCDependencyIds)
                    {
                        if (kvp.Value.Count > 0)
                        {
                            cString.Append(kvp.Key + ":");
                            foreach (string cid in kvp.Value) cString.Append(cid + ",");
                            cString.Append("~");
                        }
                    }

                    string encodedChildIds = "";
                    if (cString.Length > 0)
                    {
                        encodedChildIds = cString.ToString().Trim();
                    }

                    // The booleans go in as lowercase so they become JavaScript literals true and
                    // false.
                    sb.Append("drawLockedNodes('" + NodeID + "','" + parentIDs + "', x, y, " + LockChildrenToXPlaneOnDrag.ToString().ToLower() + ", " + LockChildrenToYPlaneOnDrag.ToString().ToLower() + ", " + AutoSnapChildrenBelow.ToString().ToLower() + ",'" + encodedParentIds + "','" + encodedChildIds + "'); ");
                }

                sb.Append("} };  ");

                sb.Append(" drag" + NodeID + ".onDragEnd = function(x, y) { ");

                //Check for any change to parent/child location
                if (LockChildrenToXPlaneOnDrag || LockChildrenToYPlaneOnDrag)
                {
                    // After a locked drag, the script resets the stored start positions of the
                    // listed nodes.
                    sb.Append("SetInitPositionForAllChildren('" + parentIDs + "'); ");
                }
                // Stores the final position, then calls back with the type digit followed by
                // "x|y", for example the digit plus "120|45". RaiseCallbackEvent reads only the
                // first character as the type, so the enum value must be a single digit.
                sb.Append("document.getElementById('" + NodeID + "InitPosition').innerHTML = x + ',' + y; " + Page.ClientScript.GetCallbackEventReference(this, "'" + ((int)CallBackType.NodeBeingRepositioned).ToString() + "' + x + '|' + y", "nodeSuccessfullyRepositioned", "null") + "; }; ");

                // The button is only built here. ToString writes it into the node's markup, and
                // its type keeps a click from posting the form.
                if (DetailsButtonText != "")
                {
                    detailsButton = new HtmlButton();
                    detailsButton.InnerText = DetailsButtonText;
                    detailsButton.Attributes.Add("type", "button");
                    // The callback argument is the type digit followed by the current HTML of the
                    // hidden MessageText div. It arrives as the data passed to
                    // NodeDetailsEventArgs.
                    detailsButton.Attributes.Add("onclick", Page.ClientScript.GetCallbackEventReference(this, "'" + ((int)CallBackType.NodeDetailsClicked).ToString() + "' + document.getElementById('" + NodeID + "MessageText').innerHTML", "nodeDetailsClicked", "null"));
                }

            }
        }
        /// <summary>
        /// Empty so the control emits no markup in the normal render pass; its HTML comes only from
        /// ToString.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            //set hover effect
            string hoverEffect = "";
            // The hover effect is added only when all three colors are set; on mouseover the
            // background takes ForeColor, and an inset border takes BorderColor.
            if (this.BackColor != Color.Empty && this.ForeColor != Color.Empty && this.BorderColor != Color.Empty)
            {
                hoverEffect =
                    " onmouseout = \"this.style.backgroundColor='';this.style.borderRight='0px'; this.style.borderBottom='0px';\" onmouseover=\"this.style.backgroundColor='" +
                    Utils.ColorToHex(this.ForeColor) + "';" +
                    "this.style.borderRight='1px inset " + Utils.ColorToHex(this.BorderColor) + "';" +
                    "this.style.borderBottom='1px inset " + Utils.ColorToHex(this.BorderColor) + "'\" ";
            }
            // Uses Unit.Value without the unit type. When the container shows details buttons,
            // each side grows by 15, so 100x80 becomes 115x95.
            double w = Width.Value, h = Height.Value;

            if (((DiagramContainer)Parent).GlobalShowDetailsButton)
            {
                w += 15;
                h += 15;
            }

            // These hidden divs hold per-node state for the client script; MessageText starts
            // empty, and InitPosition stays empty until the first qualifying onDrag.
            sb.Append("<div id='" + NodeID + "MessageText' style='display:none;'></div>");
            sb.Append("<div id='" + NodeID + "InitPosition' style='display:none;'></div>");
            sb.Append("<div id='" + NodeID + "DrawParentLines' style='display:none;'>" + DrawParentLines.ToString().ToLower() + "</div>");
            sb.Append("<div id='" + NodeID + "DrawChildLines' style='display:none;'>" + DrawChildLines.ToString().ToLower() + "</div>");
            sb.Append("<div id='" + NodeID + "SnapChildrenBelow' style='display:none;'>" + AutoSnapChildrenBelow.ToString().ToLower() + "</div>");
            // Packs line type, decoration number, color and pixel width as four "|"-separated
            // fields, with the fallbacks to the container's global values already applied.
            sb.Append("<div id='" + NodeID + "Data' style='display:none;'>" + StringEnum.GetStringValue(NodeLineType) + "|" + ((int)NodeLineDecoration).ToString() + "|" + NodeLineColor + "|" + NodeLinePixelWidth.ToString() + "</div>");
            
            // This is the div the drag script binds to by id. Its double-click argument is the
            // type digit followed by NodeUniqueIdentifier, but the double-click case in
            // RaiseCallbackEvent builds its args from properties and ignores that data.
            sb.Append("<div class='easydiagram_abs' title=\"" + HttpUtility.HtmlEncode(NodeDescription) + "\" style=\"margin: 3px 3px 3px 3px; z-index:2001; left: " + XPos + "px; top:" + YPos + "px; width:" + w.ToString() + "px;height:" + h.ToString() + "px; " + (DraggingEnabled ? "cursor:move;" : "cursor:pointer;") + "\" id=\"" + NodeID + "\"" + hoverEffect + " ondblclick = \"" + Page.ClientScript.GetCallbackEventReference(this, "'" + ((int)CallBackType.NodeDoubleClicked).ToString() + NodeUniqueIdentifier.ToString() + "'", "nodeDoubleClicked", "null") + "\">");

            if (TextPlacement == TextPosition.BelowImage)
            {
                sb.Append("<div style=\"position:relative;float:left;\">");
                sb.Append("<img src='" + HttpUtility.HtmlEncode(NodeImageUrl) + "'/>");
                sb.Append("</div>");
            }
            else if (TextPlacement == TextPosition.CenteredOnImage && !String.IsNullOrEmpty(NodeImageUrl))
            {
                // Downloads the image on the server only to size the div at its width and height
                // plus 3 pixels. ".." is removed, and a URL without "http" anywhere in it gets the
                // container's BaseUrl prepended: "../img/a.png" becomes BaseUrl+"/img/a.png". A
                // failed download throws out of ToString.
                WebClient client = new WebClient();
                string imgUrl = NodeImageUrl.Replace("..", "");
                if (imgUrl.IndexOf("http") == -1) imgUrl = ((DiagramContainer)Parent).BaseUrl + imgUrl;
                MemoryStream imageStream = new MemoryStream(client.DownloadData(imgUrl));
                Bitmap image = new Bitmap(imageStream);

                // For the CSS url(), backslashes and quotes are percent-encoded and CR/LF removed
                // before HTML-encoding, so the value stays inside url('...') and the style
                // attribute.
                sb.Append("<div style=\"width:" + (image.Width + 3).ToString() + "px;height:" + (image.Height + 3).ToString() + "px;position:relative;float:left;background-image:url('" + HttpUtility.HtmlEncode(NodeImageUrl.Replace("\\", "%5C").Replace("'", "%27").Replace("\r", "").Replace("\n", "")) + "');background-position:left top; background-repeat:no-repeat;\">");
                if (NodeText != "") sb.Append("<div style='width:100px;padding:5px;text-align:center;'>" + HttpUtility.HtmlEncode(NodeText) + "</div>");
                sb.Append("</div>");
                image.Dispose(); imageStream.Dispose(); client.Dispose();
            }

            // The details button and the delete element share one right-floated div, which is
            // rendered only if at least one of them is enabled.
            if (DetailsButtonText != "" || DeleteNodeCssClass != "")
            {
                sb.Append("<div style=\"position:relative;float:right\">");
                if (DetailsButtonText != "")
                {
                    StringWriter button = new StringWriter();
                    // Requires CreateChildControls to have built the button in this request;
                    // otherwise detailsButton is null here.
                    detailsButton.RenderControl(new HtmlTextWriter(button));
                    sb.Append(button.ToString());
                }
                if (DeleteNodeCssClass != "")
                {
                    // The delete callback sends only the type digit, so the data passed to
                    // NodeDetailsEventArgs is an empty string.
                    sb.Append("<div style=\"position:relative;\" class=\"" + DeleteNodeCssClass + "\" onclick=\"" + Page.ClientScript.GetCallbackEventReference(this, "'" + ((int)CallBackType.NodeDeleted).ToString() + "'", "nodeDeleteClicked", "null") + "\">&nbsp;</div>");
                }
                sb.Append("</div>");
            }

            // Text below the image is rendered only in BelowImage mode; CenteredOnImage writes its
            // text inside the image div instead.
            if (NodeText != "" && TextPlacement == TextPosition.BelowImage)
            {
                sb.Append("<div style='position:relative;clear:both;height:22px;width:70px;margin-left:20px'>");
                sb.Append(HttpUtility.HtmlEncode(NodeText));
                sb.Append("</div>");
            }
            sb.Append("</div>");

            return sb.ToString();
        }
        /// <summary>
        /// The first character is the callback type and the rest is data. "&lt;digit&gt;120|45"
        /// gives data "120|45", and the repositioned case parses x=120 and y=45. An empty argument
        /// makes Substring throw, a non-digit first character makes Convert throw, and an unknown
        /// type leaves LastCallbackType as it was.
        /// </summary>
        public void RaiseCallbackEvent(string eventArgument)
        {
            string data = eventArgument.Substring(1, eventArgument.Length - 1);

            switch (Convert.ToInt32(eventArgument.Substring(0, 1)))
            {
                case (int)CallBackType.NodeBeingRepositioned:
                    LastCallbackType = CallBackType.NodeBeingRepositioned;
                    string[] parts = data.Split('|');
                    ((DiagramContainer)Parent).RaiseNodeEvent(ExecutingEvent.Repositioned, new NodeRepositionEventArgs(NodeText, NodeUniqueIdentifier, Int32.Parse(parts[0]), Int32.Parse(parts[1])));
                    break;
                case (int)CallBackType.NodeDoubleClicked:
                    LastCallbackType = CallBackType.NodeDoubleClicked;
                    nodeDoubleClicked = new NodeDetailsEventArgs(NodeID, NodeText, NodeUniqueIdentifier, "");
                    ((DiagramContainer)Parent).RaiseNodeEvent(ExecutingEvent.DoubleClicked, nodeDoubleClicked);
                    break;
                case (int)CallBackType.NodeDetailsClicked:
                    LastCallbackType = CallBackType.NodeDetailsClicked;
                    nodeDetailsClicked = new NodeDetailsEventArgs(NodeID, NodeText, NodeUniqueIdentifier, data);
                    ((DiagramContainer)Parent).RaiseNodeEvent(ExecutingEvent.DetailsClicked, nodeDetailsClicked);
                    break;
                case (int)CallBackType.NodeDeleted:
                    LastCallbackType = CallBackType.NodeDeleted;
                    nodeDeleteClicked = new NodeDetailsEventArgs(NodeID, NodeText, NodeUniqueIdentifier, data);
                    ((DiagramContainer)Parent).RaiseNodeEvent(ExecutingEvent.DeleteClicked, nodeDeleteClicked);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Replies with six "##"-separated fields: dialog HTML, navigate URL, width, height,
        /// scripts on show and scripts on close. A value containing "##" can't be told apart from a
        /// separator. Repositioned and deleted callbacks reply with an empty string.
        /// </summary>
        public string GetCallbackResult()
        {
            switch (LastCallbackType)
            {
                case CallBackType.NodeBeingRepositioned:
                    return "";
                case CallBackType.NodeDoubleClicked:
                    return nodeDoubleClicked.ModalDialogueHtmlToDisplay + "##" + nodeDoubleClicked.NavigateUrl + "##" + FormatUnit(nodeDoubleClicked.ModalDialogueWidth) + "##" + FormatUnit(nodeDoubleClicked.ModalDialogueHeight) + "##" + formatScripts(nodeDoubleClicked.ScriptsToExecuteOnModalWindowShown) + "##" + formatScripts(nodeDoubleClicked.ScriptsToExecuteOnModalWindowClose);
                case CallBackType.NodeDetailsClicked:
                    return nodeDetailsClicked.ModalDialogueHtmlToDisplay + "##" + nodeDetailsClicked.NavigateUrl + "##" + FormatUnit(nodeDetailsClicked.ModalDialogueWidth) + "##" + FormatUnit(nodeDetailsClicked.ModalDialogueHeight) + "##" + formatScripts(nodeDetailsClicked.ScriptsToExecuteOnModalWindowShown) + "##" + formatScripts(nodeDetailsClicked.ScriptsToExecuteOnModalWindowClose);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Joins with ";" and drops the trailing one: ["a()","b()"] gives "a();b()", and an empty
        /// list gives "".
        /// </summary>
        private string formatScripts(List<string> allScripts)
        {
            string retVal = "";
            foreach (string s in allScripts) retVal += s + ";";
            if (retVal.Length > 0) return retVal.Substring(0, retVal.Length - 1); else return "";
        }

        /// <summary>
        /// Appends "%" or "px" to the numeric value, so 50% gives "50%" and 300px gives "300px".
        /// Any other unit type gives the bare number, so 2em gives "2".
        /// </summary>
        private string FormatUnit(Unit unitToFormat)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(unitToFormat.Value.ToString());
            switch (unitToFormat.Type)
            {
                case UnitType.Percentage:
                    sb.Append("%");
                    break;
                case UnitType.Pixel:
                    sb.Append("px");
                    break;
            }
            return sb.ToString();
        }
    }
}
