/*
 * Renders an interactive node diagram as an ASP.NET composite control and answers the browser's
 * client callbacks for it. Node data lives in session state under a key built from a per-diagram
 * identifier that is kept in view state. CreateChildControls turns each DiagramNode into an
 * InternalDiagramNode child and adds preload images and stylesheet links. OnPreRender registers
 * script includes and builds the per-node JavaScript for lines, locking and whole-body dragging,
 * and Render writes the diagram markup and start-up calls. A callback reaches RaiseCallbackEvent,
 * which records its kind in LastCallbackType and raises the matching event through RaiseNodeEvent;
 * GetCallbackResult then reads that kind to build the reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;

using Dalsavex.WelmeTix.Diagramming.Drawing;

namespace Dalsavex.WelmeTix.Diagramming
{
    /// <summary>
    /// The designer and toolbox attributes decide how the control appears at design time.
    /// ToolboxData sets the tag a toolbox drop inserts. At run time the control registers every
    /// script through ScriptManager when IsEnclosedInUpdatePanel is true, and through
    /// Page.ClientScript otherwise.
    /// </summary>
    [Designer(typeof(DiagramDesigner)), 
    ToolboxData("<{0}:DiagramContainer runat=server></{0}:DiagramContainer>")]
    public class DiagramContainer : CompositeControl, ICallbackEventHandler, INamingContainer
    {
        /// <summary>
        /// Set by RaiseCallbackEvent for a status-check callback and read back by GetCallbackResult
        /// in the same callback. The same instance is handed to NodeStatusElapsed handlers, so the
        /// reply reports whatever its statuses hold after those handlers have run.
        /// </summary>
        private NodeStatusEventArgs checkNodeStatus;

        /// <summary>
        /// Render turns whatever this holds into the body of the page function
        /// initDragging_&lt;identifier&gt;() by wrapping it, and a start-up timer calls that
        /// function.
        /// </summary>
        internal StringBuilder allDragging = new StringBuilder();
        /// <summary>
        /// Render writes this text as it stands inside the diagram div, after allParentImages and
        /// before the node markup.
        /// </summary>
        internal StringBuilder allChildImages = new StringBuilder();
        /// <summary>
        /// Render writes this first inside the diagram div, so these images come before the child
        /// images and the nodes in document order.
        /// </summary>
        internal StringBuilder allParentImages = new StringBuilder();

        #region Layout Logic

        /// <summary>
        /// base.Render, called at the end of Render, wraps the child controls in this tag. It comes
        /// after the diagram div that Render writes by hand, so this tag is not the diagram's
        /// container.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Br;
            }
        }

        #endregion

        #region Event functionality

        #region Dalsavex.WelmeTix.Diagramming Handlers

        /// <summary>
        /// The test compares the grandparent's exact type. A subclass of UpdatePanel, or a
        /// placement nested one level deeper, gives false and sends every registration through
        /// Page.ClientScript. Parent and Parent.Parent must be non-null, or this throws.
        /// </summary>
        internal bool IsEnclosedInUpdatePanel
        {
            get
            {
                return (this.Parent.Parent.GetType() == typeof(UpdatePanel));
            }
        }

        /// <summary>
        /// Each event stores its handler in the control's Events list under the key
        /// StringEnum.GetStringValue gives for its ExecutingEvent member. RaiseNodeEvent looks
        /// handlers up with the same key, so add, remove and raise must use the same member. This
        /// one fires for CheckingNodeStatuses callbacks, which come from the setInterval that
        /// OnPreRender emits.
        /// </summary>
        [Description("Raised when the status timer associated with NodeStatusCheckInterval elapses")]
        [Category("Action")]
        public event NodeCheckStatusEventHandler NodeStatusElapsed
        {
            add
            {
                Events.AddHandler(StringEnum.GetStringValue(ExecutingEvent.StatusElapsed), value);
            }
            remove
            {
                Events.RemoveHandler(StringEnum.GetStringValue(ExecutingEvent.StatusElapsed), value);
            }
        }

        /// <summary>
        /// Fired from the NodeBeingRepositioned callback. RaiseNodeEvent stores the new X and Y on
        /// the session-held node before calling handlers.
        /// </summary>
        [Description("Raised when a node is repositioned")]
        [Category("Action")]
        public event NodeRepositionedEventHandler NodeRepositioned
        {
            add
            {
                Events.AddHandler(StringEnum.GetStringValue(ExecutingEvent.Repositioned), value);
            }
            remove
            {
                Events.RemoveHandler(StringEnum.GetStringValue(ExecutingEvent.Repositioned), value);
            }
        }

        /// <summary>
        /// RaiseNodeEvent casts the arguments for this event to NodeDetailsEventArgs, so the caller
        /// must pass that type.
        /// </summary>
        [Description("Raised when a node is double clicked")]
        [Category("Action")]
        public event NodeDoubleClickedEventHandler NodeDoubleClicked
        {
            add
            {
                Events.AddHandler(StringEnum.GetStringValue(ExecutingEvent.DoubleClicked), value);
            }
            remove
            {
                Events.RemoveHandler(StringEnum.GetStringValue(ExecutingEvent.DoubleClicked), value);
            }
        }

        /// <summary>
        /// Handlers receive NodeDetailsEventArgs. The cast happens in RaiseNodeEvent, so any other
        /// argument type throws there.
        /// </summary>
        [Category("Action")]
        [Description("Raised when a node's detail button is clicked")]
        public event NodeDetailsClickedEventHandler NodeDetailsClicked
        {
            add
            {
                Events.AddHandler(StringEnum.GetStringValue(ExecutingEvent.DetailsClicked), value);
            }
            remove
            {
                Events.RemoveHandler(StringEnum.GetStringValue(ExecutingEvent.DetailsClicked), value);
            }
        }

        /// <summary>
        /// Shares NodeDetailsEventArgs with the details and double-click events, so the arguments
        /// alone do not tell handlers which action raised them.
        /// </summary>
        [Category("Action")]
        [Description("Raised when a node is deleted")]
        public event NodeDeleteClickedEventHandler NodeDeleted
        {
            add
            {
                Events.AddHandler(StringEnum.GetStringValue(ExecutingEvent.DeleteClicked), value);
            }
            remove
            {
                Events.RemoveHandler(StringEnum.GetStringValue(ExecutingEvent.DeleteClicked), value);
            }
        }

        /// <summary>
        /// Fired from the DiagramInitialized callback after XOffSet and YOffSet have been parsed.
        /// The offsets reach handlers through DiagramInitializedEventArgs.
        /// </summary>
        [Category("Action")]
        [Description("Raised when the diagram is initialized -- after all the nodes have been added, and the offsets calculated")]
        public event DiagramInitializedEventHandler DiagramInitialized
        {
            add
            {
                Events.AddHandler(StringEnum.GetStringValue(ExecutingEvent.DiagramInitialized), value);
            }
            remove
            {
                Events.RemoveHandler(StringEnum.GetStringValue(ExecutingEvent.DiagramInitialized), value);
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached for eventType. Otherwise it casts e to the
        /// argument type of that event and calls the delegate with this control as sender. A
        /// mismatched e throws InvalidCastException. An ExecutingEvent member without a case here
        /// is ignored silently.
        /// </summary>
        public void RaiseNodeEvent(ExecutingEvent eventType, EventArgs e)
        {
            if (Events[StringEnum.GetStringValue(eventType)] != null)
            {
                switch (eventType)
                {                    
                    case ExecutingEvent.Repositioned:
                        // Searches every DiagramContainer on the page, not only this one. If no
                        // container holds the identifier, container is null and the next line
                        // throws.
                        DiagramContainer container = ReturnDiagramContainerByUniqueNodeIdentifier(((NodeRepositionEventArgs)e).NodeUniqueIdentifier);
                        // The container was found by this same identifier, so idx is not -1 here.
                        int idx = container.AllNodes.FindIndex(dn => dn.NodeUniqueIdentifier == ((NodeRepositionEventArgs)e).NodeUniqueIdentifier);

                        // This writes to the DiagramNode object inside the session list, so the
                        // new position is kept for later requests. The write happens only when a
                        // Repositioned handler is attached, because the whole switch sits inside
                        // the handler check.
                        container.AllNodes[idx].XPos = ((NodeRepositionEventArgs)e).X;
                        container.AllNodes[idx].YPos = ((NodeRepositionEventArgs)e).Y;

                        ((NodeRepositionedEventHandler)Events[StringEnum.GetStringValue(ExecutingEvent.Repositioned)])(this,
                            (NodeRepositionEventArgs)e);
                        break;
                    case ExecutingEvent.DetailsClicked:
                        ((NodeDetailsClickedEventHandler)Events[StringEnum.GetStringValue(ExecutingEvent.DetailsClicked)])(this,
                            (NodeDetailsEventArgs)e);
                        break;
                    case ExecutingEvent.DoubleClicked:
                        ((NodeDoubleClickedEventHandler)Events[StringEnum.GetStringValue(ExecutingEvent.DoubleClicked)])(this,
                            (NodeDetailsEventArgs)e);
                        break;
                    case ExecutingEvent.StatusElapsed:
                        ((NodeCheckStatusEventHandler)Events[StringEnum.GetStringValue(ExecutingEvent.StatusElapsed)])(this,
                            (NodeStatusEventArgs)e);
                        break;
                    case ExecutingEvent.DeleteClicked:
                        ((NodeDeleteClickedEventHandler)Events[StringEnum.GetStringValue(ExecutingEvent.DeleteClicked)])(this,
                            (NodeDetailsEventArgs)e);
                        break;
                    case ExecutingEvent.DiagramInitialized:
                        ((DiagramInitializedEventHandler)Events[StringEnum.GetStringValue(ExecutingEvent.DiagramInitialized)])(this,
                            (DiagramInitializedEventArgs)e);
                        break;
                }
            }
        }

        #endregion

        #endregion

        #region Diagram & Node management functionality

        /// <summary>
        /// Created once as the first ten hex characters of a GUID with its dashes removed, from 32
        /// characters, and kept in ViewState so postbacks of the same page reuse it. It is the
        /// suffix of the session key for AllNodes, the prefix of the diagram's element ids, and
        /// part of several script registration keys, so changing it breaks the link to the stored
        /// nodes.
        /// </summary>
        internal string UniqueDiagramIdentifier
        {
            get
            {
                if (ViewState["_uniqueDiagramIdentifier"] == null)
                    ViewState["_uniqueDiagramIdentifier"] = Guid.NewGuid().ToString().Replace("-", "").Trim().Substring(0, 10);

                return ViewState["_uniqueDiagramIdentifier"].ToString();
            }
        }

        /// <summary>
        /// Defaults to true when never set. CreateChildControls emits preload images only when this
        /// is true and GlobalLineType is Direct.
        /// </summary>
        public bool PreloadImages
        {
            get
            {
                if (ViewState["_preloadImages"] == null)
                    return true;
                else
                    return (bool)ViewState["_preloadImages"];
            }
            set
            {
                ViewState["_preloadImages"] = value;
            }
        }

        /// <summary>
        /// The first read writes Utils.HomeUrl into ViewState, and later reads return that stored
        /// value. It is the prefix of every image-handler URL in the preload markup and in the
        /// generated returnImage, returnArrow and returnTransparentPixel script.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                if (ViewState["_baseUrl"] == null)
                    ViewState["_baseUrl"] = Utils.HomeUrl;

                return ViewState["_baseUrl"].ToString();
            }
            set
            {
                ViewState["_baseUrl"] = value;
            }
        }

        /// <summary>
        /// Zero until a DiagramInitialized callback parses the browser-reported offset. The private
        /// setter means only RaiseCallbackEvent changes it.
        /// </summary>
        internal int XOffSet
        {
            get
            {
                if (ViewState["_xOffset"] == null)
                    return 0;
                else
                    return (int)ViewState["_xOffset"];
            }
            private set
            {
                ViewState["_xOffset"] = value;
            }
        }
        /// <summary>
        /// Set with XOffSet from the same "x~y" callback data. It reads 0 before that callback has
        /// run.
        /// </summary>
        internal int YOffSet
        {
            get
            {
                if (ViewState["_yOffset"] == null)
                    return 0;
                else
                    return (int)ViewState["_yOffset"];
            }
            private set
            {
                ViewState["_yOffset"] = value;
            }
        }

        /// <summary>
        /// The default is not written back to ViewState, unlike BaseUrl and ZIndex, so it stays
        /// unstored until a caller sets it.
        /// </summary>
        public string GlobalLineColor
        {
            get
            {
                if (ViewState["_globalLineColor"] == null)
                    return "333333";
                else
                    return ViewState["_globalLineColor"].ToString();
            }
            set
            {
                ViewState["_globalLineColor"] = value;
            }
        }

        /// <summary>
        /// Default width of 1 pixel when never set.
        /// </summary>
        public int GlobalLinePixelWidth
        {
            get
            {
                if (ViewState["_globalLinePixelWidth"] == null)
                    return 1;
                else
                    return (int)ViewState["_globalLinePixelWidth"];
            }
            set
            {
                ViewState["_globalLinePixelWidth"] = value;
            }
        }
        /// <summary>
        /// Defaults to false. Like the other Global* settings, only the value given here comes from
        /// this class.
        /// </summary>
        public bool GlobalShowDetailsButton
        {
            get
            {
                if (ViewState["_globalShowDetailsButton"] == null)
                    return false;
                else
                    return (bool)ViewState["_globalShowDetailsButton"];
            }
            set
            {
                ViewState["_globalShowDetailsButton"] = value;
            }
        }

        /// <summary>
        /// Only LineType.Direct lets CreateChildControls emit preload images; any other value skips
        /// the whole preload block.
        /// </summary>
        public LineType GlobalLineType
        {
            get
            {
                if (ViewState["_globalLineType"] == null)
                    return LineType.Direct;
                else
                    return (LineType)ViewState["_globalLineType"];
            }
            set
            {
                ViewState["_globalLineType"] = value;
            }
        }

        /// <summary>
        /// Defaults to Solid when never set.
        /// </summary>
        public LineDecoration GlobalLineDecoration
        {
            get
            {
                if (ViewState["_globalLineDecoration"] == null)
                    return LineDecoration.Solid;
                else
                    return (LineDecoration)ViewState["_globalLineDecoration"];
            }
            set
            {
                ViewState["_globalLineDecoration"] = value;
            }
        }

        /// <summary>
        /// -1 means no polling, and it is also the value when never set. Any other value, including
        /// 0, makes OnPreRender emit a setInterval with this number as the browser delay in
        /// milliseconds.
        /// </summary>
        public virtual int NodeStatusCheckInterval
        {
            get
            {
                if (ViewState["_nodeStatusCheckInterval"] != null)
                {
                    return (int)ViewState["_nodeStatusCheckInterval"];
                }
                else
                {
                    return -1;
                }
            }

            set
            {
                this.ViewState["_nodeStatusCheckInterval"] = value;
            }
        }
        /// <summary>
        /// The first read stores 2000 in ViewState, so from then on the value travels with the page
        /// even if no caller ever set it.
        /// </summary>
        public virtual int ZIndex
        {
            get
            {
                if (ViewState["_zIndex"] != null)
                {
                    return (int)ViewState["_zIndex"];
                }
                else
                {
                    ViewState["_zIndex"] = 2000;
                    return 2000;
                }
            }

            set
            {
                ViewState["_zIndex"] = value;
            }
        }
        /// <summary>
        /// Carries the callback kind from RaiseCallbackEvent to GetCallbackResult. It is kept in
        /// ViewState and is reset to Undefined only after a status-check or initialization reply.
        /// NodeBeingRepositioned and Undefined are left as they are.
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
            set
            {
                ViewState["_lastCallBackType"] = value;
            }
        }

        /// <summary>
        /// When true, OnPreRender generates document-wide mouse handlers that move every node by
        /// the drag distance. It defaults to false.
        /// </summary>
        public virtual bool AllowBodyDragging
        {
            get
            {
                if (ViewState["_allowBodyDragging"] == null)
                    return false;
                else
                    return (bool)ViewState["_allowBodyDragging"];
            }
            set
            {
                ViewState["_allowBodyDragging"] = value;
            }
        }

        /// <summary>
        /// Placed verbatim between single quotes in the generated returnClassName function. The
        /// empty default makes that function return '' for warnings.
        /// </summary>
        public virtual string OnWarningCssClass
        {
            get
            {
                if (ViewState["_onWarningCssClass"] != null)
                    return ViewState["_onWarningCssClass"].ToString();
                else return "";
            }
            set
            {
                ViewState["_onWarningCssClass"] = value;
            }
        }

        /// <summary>
        /// Returned by returnClassName for the 'error' log type; empty when never set.
        /// </summary>
        public virtual string OnErrorCssClass
        {
            get
            {
                if (ViewState["_onErrorCssClass"] != null)
                    return ViewState["_onErrorCssClass"].ToString();
                else return "";
            }
            set
            {
                ViewState["_onErrorCssClass"] = value;
            }
        }

        /// <summary>
        /// Returned by returnClassName for the 'info' log type; empty when never set.
        /// </summary>
        public virtual string OnInfoCssClass
        {
            get
            {
                if (ViewState["_onInfoCssClass"] != null)
                    return ViewState["_onInfoCssClass"].ToString();
                else return "";
            }
            set
            {
                ViewState["_onInfoCssClass"] = value;
            }
        }

        /// <summary>
        /// The list lives in Page.Session under "AllNodes_" plus UniqueDiagramIdentifier.
        /// Containers with different identifiers keep separate lists, and a list survives across
        /// requests in the same session. The getter stores an empty list on first access, so it
        /// never returns null. It needs Page and its session to be available.
        /// </summary>
        public virtual List<DiagramNode> AllNodes
        {
            get
            {
                if (Page.Session["AllNodes_" + UniqueDiagramIdentifier] == null)
                    Page.Session["AllNodes_" + UniqueDiagramIdentifier] = new List<DiagramNode>();

                return (List<DiagramNode>)Page.Session["AllNodes_" + UniqueDiagramIdentifier];
            }
            set
            {
                Page.Session["AllNodes_" + UniqueDiagramIdentifier] = value;
            }
        }

        /// <summary>
        /// Walks every diagram on the page in control-tree order and returns the first node whose
        /// NodeID equals id, or null when none matches. A node with a null NodeID makes this throw.
        /// </summary>
        public DiagramNode ReturnDiagramNodeByNodeId(string id)
        {
            foreach (DiagramContainer container in AllDiagramContainers)
            {
                foreach (DiagramNode node in container.AllNodes)
                    if (node.NodeID.Equals(id)) return node;
            }

            return null;
        }

        /// <summary>
        /// Builds a new list on every access by walking the whole page tree, and the list includes
        /// this control. Each lookup below therefore walks the page once per call.
        /// </summary>
        internal List<DiagramContainer> AllDiagramContainers
        {
            get
            {
                List<DiagramContainer> containers = new List<DiagramContainer>();
                List<Control> ctrls = new List<Control>();

                Utils.RecursivelyFindAllTypesOfControl(Page, typeof(DiagramContainer), ref ctrls);

                foreach (Control c in ctrls)
                    containers.Add((DiagramContainer)c);

                return containers;
            }
        }

        /// <summary>
        /// Returns the first container in tree order whose AllNodes holds the unique identifier, or
        /// null. RaiseNodeEvent relies on this to update the right diagram's session list.
        /// </summary>
        internal DiagramContainer ReturnDiagramContainerByUniqueNodeIdentifier(int id)
        {
            foreach (DiagramContainer container in AllDiagramContainers)
            {
                if (container.AllNodes.Find(dn => dn.NodeUniqueIdentifier == id) != null)
                {
                    return container;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first matching node itself, not a position, searching every diagram on the
        /// page; null when no node has this NodeUniqueIdentifier.
        /// </summary>
        public DiagramNode ReturnDiagramNodeIndexByUniqueIdentifier(int id)
        {
            foreach (DiagramContainer container in AllDiagramContainers)
            {
                foreach (DiagramNode node in container.AllNodes)
                    if (node.NodeUniqueIdentifier.Equals(id)) return node;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Builds client helpers: three build image-handler URLs from BaseUrl, and
        /// SetInitPositionForAllChildren reports node positions back to the server. Only the script
        /// text is built here; OnPreRender calls this method before anything else so the helpers
        /// are registered ahead of the per-node start-up script.
        /// </summary>
        private void CreateDiagrammingJavascript()
        {
            StringBuilder returnData = new StringBuilder();
            returnData.Append("function returnTransparentPixel() { " + Environment.NewLine);
            returnData.Append("rPix = '" + BaseUrl + "/Dalsavex.WelmeTix.Diagramming.ashx?transparent=true'; " + Environment.NewLine);
            returnData.Append("return rPix;" + Environment.NewLine);
            returnData.Append("}" + Environment.NewLine);
            returnData.Append("function returnImage(nbr, dir, col, deco, wid) { " + Environment.NewLine);
            returnData.Append("var rImage = '';" + Environment.NewLine);
            // The URL is assembled in the browser from the function's arguments. Only BaseUrl and
            // the handler path are fixed here on the server.
            returnData.Append("rImage = '" + BaseUrl + "/Dalsavex.WelmeTix.Diagramming.ashx?col=' + col + '&dir=' + dir + '&box=' + nbr + '&deco=' + deco + '&wid=' + wid;");
            returnData.Append("return rImage;" + Environment.NewLine);
            returnData.Append("} " + Environment.NewLine);
            returnData.Append("function returnArrow(nbr, dir, col, deco, wid, lType) { " + Environment.NewLine);
            returnData.Append("var rImage = '';" + Environment.NewLine);
            returnData.Append("rImage = '" + BaseUrl + "/Dalsavex.WelmeTix.Diagramming.ashx?col=' + col + '&dir=' + dir + '&box=' + nbr + '&deco=' + deco + '&wid=' + wid + '&arrow=true'; ");
            returnData.Append("return rImage;" + Environment.NewLine);
            returnData.Append("} " + Environment.NewLine);
            // For each comma-separated id, the generated code reads the element's inline left and
            // top, strips "px" and parses them. It writes "x,y" into the element with id plus
            // "InitPosition", and sends one NodeBeingRepositioned callback per node.
            returnData.Append("function SetInitPositionForAllChildren(dependentIds) { ");
            returnData.Append("var getDependencies = dependentIds.split(','); ");
            returnData.Append("for (d = 0; d < getDependencies.length; d++) { ");
            returnData.Append("var gDependency = document.getElementById(getDependencies[d]); ");
            returnData.Append("if (gDependency) { ");
            returnData.Append("var Bx = gDependency.style.left; ");
            returnData.Append("var By = gDependency.style.top; ");
            returnData.Append("Bx = parseInt(Bx.replace('px','')); By = parseInt(By.replace('px','')); ");
            returnData.Append("document.getElementById(getDependencies[d] + 'InitPosition').innerHTML = Bx + ',' + By; ");
            // The argument is the type digit followed by "x|y|id". If the type value were 1, a
            // node "nodeA" at 120px, 40px sends "1120|40|nodeA", and RaiseCallbackEvent strips the
            // first character to get "120|40|nodeA".
            returnData.Append(Page.ClientScript.GetCallbackEventReference(this, "'" + ((int)CallBackType.NodeBeingRepositioned).ToString() + "' + Bx + '|' + By + '|' + getDependencies[d]", "nodeSuccessfullyRepositioned", "null") + "; ");
            returnData.Append("} ");
            returnData.Append("} ");
            returnData.Append("} ");

            // Inside an UpdatePanel, registration goes through ScriptManager so partial updates
            // deliver the script too. Outside one, the include and the block are registered only
            // when a check on their key finds them absent.
            if (IsEnclosedInUpdatePanel)
            {
                ScriptManager.RegisterClientScriptInclude(this, GetType(), "diagramming", Page.ClientScript.GetWebResourceUrl(typeof(InternalDiagramNode), "Dalsavex.WelmeTix.Diagramming.Resources.diagramming.js"));
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "diagrammingImageBuilding", returnData.ToString(), true);
            }
            else
            {
                if (!Page.ClientScript.IsClientScriptIncludeRegistered("diagramming"))
                    Page.ClientScript.RegisterClientScriptInclude("diagramming", Page.ClientScript.GetWebResourceUrl(typeof(InternalDiagramNode), "Dalsavex.WelmeTix.Diagramming.Resources.diagramming.js"));
                if (!Page.ClientScript.IsClientScriptBlockRegistered("diagrammingImageBuilding"))
                    Page.ClientScript.RegisterClientScriptBlock(typeof(InternalDiagramNode), "diagrammingImageBuilding", returnData.ToString(), true);
            }
        }

        /// <summary>
        /// Rebuilds the child controls from AllNodes on each request. CompositeControl makes sure
        /// this runs before Controls is used, including during callbacks.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Distinct decorations, colors and widths across all nodes. The preload loop combines
            // them, so fewer distinct values mean fewer preload images.
            List<LineDecoration> AllLineDecorations = new List<LineDecoration>();
            List<string> AllLineColors = new List<string>();
            List<int> AllLineWidths = new List<int>();

            // When the session holds a DiagramContainer under "diagrama", that container's node
            // list replaces this diagram's list. The setter stores the same list object under this
            // diagram's own key.
            if (Page.Session["diagrama"] != null)
                AllNodes = ((DiagramContainer)Page.Session["diagrama"]).AllNodes;

            foreach (DiagramNode dn in AllNodes)
            {
                // Copies each DiagramNode onto a new InternalDiagramNode. A property missing from
                // this copy is not seen by the rendered node or by the script built in
                // OnPreRender.
                InternalDiagramNode idn = new InternalDiagramNode(dn.ImageUrl, dn.NodeText, dn.NodeDescription, dn.NodeID, dn.NodeUniqueIdentifier, dn.XPos, dn.YPos,
                    dn.ParentOfIds, dn.ChildOfIds);
                idn.Width = dn.Width;
                idn.Height = dn.Height;
                idn.BackColor = dn.BackColor;
                idn.ForeColor = dn.ForeColor;
                idn.BorderColor = dn.BorderColor;
                idn.LockChildrenToXPlaneOnDrag = dn.LockChildrenToXPlaneOnDrag;
                idn.LockChildrenToYPlaneOnDrag = dn.LockChildrenToYPlaneOnDrag;
                idn.AutoSnapChildrenBelow = dn.AutoSnapChildrenBelow;
                idn.DraggingEnabled = dn.DraggingEnabled;
                idn.DrawParentLines = dn.DrawParentLines;
                idn.DrawChildLines = dn.DrawChildLines;
                idn.TextPlacement = dn.TextPlacement;
                idn.NodeLineColor = dn.NodeLineColor;
                idn.NodeLinePixelWidth = dn.NodeLinePixelWidth;
                idn.NodeLineType = dn.NodeLineType;
                idn.NodeLineDecoration = dn.NodeLineDecoration;
                idn.DetailsButtonText = dn.DetailsButtonText;
                idn.DeleteNodeCssClass = dn.DeleteNodeCssClass;

                // Children are added in AllNodes order, which sets the order of the generated
                // script and of the status dictionary in callbacks.
                Controls.Add(idn);

                // Contains is a linear search, which is enough for the few distinct values a
                // diagram usually has.
                if (!AllLineDecorations.Contains(idn.NodeLineDecoration))
                    AllLineDecorations.Add(idn.NodeLineDecoration);
                if (!AllLineColors.Contains(idn.NodeLineColor))
                    AllLineColors.Add(idn.NodeLineColor);
                if (!AllLineWidths.Contains(idn.NodeLinePixelWidth))
                    AllLineWidths.Add(idn.NodeLinePixelWidth);
            }

            StringBuilder sb = new StringBuilder();

            //preload the images
            sb.Append("<div id=\"preload\" style=\"height:0;overflow:hidden\">");

            // The box sizes used are 1 to 9 and every multiple of 10 up to 190, which is 28
            // values. Each size gets four img tags for every color, decoration and width
            // combination. With 2 colors, 1 decoration and 1 width that is 28 × 2 × 4 = 224 tags.
            if (PreloadImages && GlobalLineType == LineType.Direct)
            {
                for (int i = 1; i < 200; i++)
                {
                    if (i % 10 == 0 || i < 10)
                    {
                        foreach (string color in AllLineColors)
                        {
                            foreach (LineDecoration decoration in AllLineDecorations)
                            {
                                foreach (int width in AllLineWidths)
                                {
                                    sb.Append("<img alt = '' src = '" + BaseUrl +
                                        "/Dalsavex.WelmeTix.Diagramming.ashx?col=" + color + "&dir=up&box=" + i.ToString() +
                                        "&deco=" + ((int)decoration).ToString() + "&wid=" + width.ToString() + "'/>");
                                    sb.Append("<img alt = '' src = '" + BaseUrl +
                                        "/Dalsavex.WelmeTix.Diagramming.ashx?col=" + color + "&dir=down&box=" + i.ToString() +
                                        "&deco=" + ((int)decoration).ToString() + "&wid=" + width.ToString() + "'/>");
                                    sb.Append("<img alt = '' src = '" + BaseUrl +
                                        "/Dalsavex.WelmeTix.Diagramming.ashx?col=" + color + "&dir=up&box=" + i.ToString() +
                                        "&deco=" + ((int)decoration).ToString() + "&wid=" + width.ToString() + "'/>");
                                    sb.Append("<img alt = '' src = '" + BaseUrl +
                                        "/Dalsavex.WelmeTix.Diagramming.ashx?col=" + color + "&dir=down&box=" + i.ToString() +
                                        "&deco=" + ((int)decoration).ToString() + "&wid=" + width.ToString() + "'/>");
                                }
                            }
                        }
                    }
                }
            }

            // The div has zero height and hidden overflow, so the browser fetches the images
            // without showing them. The start-up script in OnPreRender collects them by the fixed
            // id 'preload'.
            sb.Append("</div>");

            Controls.Add(new LiteralControl(sb.ToString()));

            // The stylesheet link points at an embedded resource URL, so the CSS file must stay
            // embedded in the assembly under this exact name.
            string modalboxCss = "<link rel=\"stylesheet\" href=\"" + Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.modalbox.css") + "\" type=\"text/css\" media=\"screen\" />";

            Controls.Add(new LiteralControl(modalboxCss));

            StringBuilder spinConfig = new StringBuilder();

            // Uses the embedded spinner image as the background of #MB_loading. The large negative
            // text-indent pushes the element's text out of view.
            spinConfig.Append("<style type=\"text/css\"> #MB_loading { padding: 1.5em; text-indent: -10000px; background: transparent url(" +
                Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.spinner.gif") + ") 50% 0 no-repeat;</style>");

            Controls.Add(new LiteralControl(spinConfig.ToString()));
            string tooltipsCss = "<link rel=\"stylesheet\" href=\"" + Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.tooltips.css") + "\" type=\"text/css\" media=\"screen\" />";

            Controls.Add(new LiteralControl(tooltipsCss));
        }

        /// <summary>
        /// The order matters. It registers the initialization callback, writes the hidden offset
        /// inputs, emits the dragging function and its timer, then writes the diagram div with line
        /// images and node markup, and last lets base.Render wrap the children.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            ClientScriptManager cm = Page.ClientScript;
            string cbReference;

            // setOffsets runs in the browser, and its return value is appended to the type digit.
            // RaiseCallbackEvent splits the rest on '~' and parses two integers, so the value must
            // have the form "x~y". An unset Width or Height passes 0.
            cbReference = cm.GetCallbackEventReference(this,
                "'" + ((int)CallBackType.DiagramInitialized).ToString() + "' + setOffsets('" + UniqueDiagramIdentifier + "', " + Width.Value.ToString() + "," + Height.Value.ToString() + ")",
                "InitializeDiagram", "null") + "; ";

            // Client-side scratch fields named per diagram, so several diagrams on one page do not
            // share them.
            writer.Write("<input type='hidden' id='" + UniqueDiagramIdentifier + "_xStart'/>");
            writer.Write("<input type='hidden' id='" + UniqueDiagramIdentifier + "_xOffSet'/>");
            writer.Write("<input type='hidden' id='" + UniqueDiagramIdentifier + "_yStart'/>");
            writer.Write("<input type='hidden' id='" + UniqueDiagramIdentifier + "_yOffSet'/>");

            if (IsEnclosedInUpdatePanel)
                ScriptManager.RegisterStartupScript(this, GetType(), "holdInit_" + UniqueDiagramIdentifier, cbReference, true);
            else
                Page.ClientScript.RegisterStartupScript(GetType(), "holdInit_" + UniqueDiagramIdentifier, cbReference, true);

            // Turns the collected statements into one named function for this diagram, which the
            // delayed start-up call below invokes.
            allDragging.Insert(0, "function initDragging_" + UniqueDiagramIdentifier + "() { ");
            allDragging.Append(" } ");

            // On the first request the function is written inline. On a postback it is registered
            // as a start-up script instead: the form's script blocks are already written when
            // Render runs, and its start-up scripts are not.
            if (!Page.IsPostBack)
                writer.Write("<script type=\"text/javascript\">" + allDragging.ToString() + "</script>");
            else
            {
                if (IsEnclosedInUpdatePanel)
                    ScriptManager.RegisterStartupScript(this, GetType(), "allDragging", allDragging.ToString(), true);
                else
                    Page.ClientScript.RegisterStartupScript(GetType(), "allDragging", allDragging.ToString(), true);
            }


            // Calls initDragging_<identifier>() one second after start-up; the start-up code
            // itself does not wait for anything.
            if (IsEnclosedInUpdatePanel)
                ScriptManager.RegisterStartupScript(this, GetType(), "initDragScript_" + UniqueDiagramIdentifier, " setTimeout(\"initDragging_" + UniqueDiagramIdentifier + "();\", 1000); ", true);
            else
                Page.ClientScript.RegisterStartupScript(GetType(), "initDragScript_" + UniqueDiagramIdentifier, " setTimeout(\"initDragging_" + UniqueDiagramIdentifier + "();\", 1000); ", true);
            
            // The diagram div is sized from Width and Height in pixels and positioned relatively.
            // Elements styled with easydiagram_abs inside it are therefore placed relative to the
            // diagram.
            writer.Write("<style type=\"text/css\">.easydiagram_abs { position:absolute; }</style>");
            writer.Write("<div id='" + UniqueDiagramIdentifier + "' style='width:" + Width.Value.ToString() + "px;height:" + Height.Value.ToString() + "px;position:relative;'>");
            writer.Write(allParentImages);
            writer.Write(allChildImages);

            List<Control> ctrls = new List<Control>();

            // Searches the child tree recursively, unlike OnPreRender and RaiseCallbackEvent,
            // which only look at direct children.
            Utils.RecursivelyFindAllTypesOfControl(this, typeof(InternalDiagramNode), ref ctrls);

            // Each node's markup here comes from its ToString(), written inside the diagram div.
            foreach (Control c in ctrls)
                writer.Write(((InternalDiagramNode)c).ToString());

            writer.Write("</div>");

            base.Render(writer);
        }

        /// <summary>
        /// Registers the shared helpers and libraries, builds the per-node start-up script, and,
        /// when AllowBodyDragging is set, builds the document-wide drag handlers. Registration has
        /// to happen here, before Render, for Page.ClientScript blocks to reach the page.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            StringBuilder jsDragging = new StringBuilder();

            CreateDiagrammingJavascript();

            StringBuilder preloadScript = new StringBuilder();

            // A client script block declares preloadedImages, and this start-up script fills it.
            // Blocks are written near the top of the form and start-up scripts near the end, so
            // the variable exists before it is assigned.
            preloadScript.Append("preloadedImages = document.getElementById('preload').getElementsByTagName('img'); ");

            if (IsEnclosedInUpdatePanel)
            {
                ScriptManager.RegisterStartupScript(this, typeof(DiagramContainer), "preloadingImages", preloadScript.ToString(), true);
                ScriptManager.RegisterClientScriptBlock(this, typeof(DiagramContainer), "globalPreloadedImages", "var preloadedImages;", true);
                // The libraries come from embedded resources under fixed names. Renaming a
                // resource without changing its string here breaks the include.
                ScriptManager.RegisterClientScriptInclude(this, typeof(DiagramContainer), "dragdrop", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.dom-drag.js"));
                ScriptManager.RegisterClientScriptInclude(this, typeof(DiagramContainer), "callbackevents", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.callbackevents.js"));
                ScriptManager.RegisterClientScriptInclude(this, typeof(DiagramContainer), "prototype", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.prototype.js"));
                ScriptManager.RegisterClientScriptInclude(this, typeof(DiagramContainer), "scriptaculous", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.scriptaculous.js?load=builder,effects"));
                ScriptManager.RegisterClientScriptInclude(this, typeof(DiagramContainer), "effects", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.effects.js"));
                ScriptManager.RegisterClientScriptInclude(this, typeof(DiagramContainer), "builder", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.builder.js"));
                ScriptManager.RegisterClientScriptInclude(this, typeof(DiagramContainer), "modalbox", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.modalbox.js"));
                ScriptManager.RegisterClientScriptInclude(this, typeof(DiagramContainer), "tooltips", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.tooltips.js"));
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(typeof(DiagramContainer), "preloadingImages", preloadScript.ToString(), true);
                Page.ClientScript.RegisterClientScriptBlock(typeof(DiagramContainer), "globalPreloadedImages", "var preloadedImages;", true);
                Page.ClientScript.RegisterClientScriptInclude(typeof(DiagramContainer), "dragdrop", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.dom-drag.js"));
                Page.ClientScript.RegisterClientScriptInclude(typeof(DiagramContainer), "callbackevents", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.callbackevents.js"));
                Page.ClientScript.RegisterClientScriptInclude(typeof(DiagramContainer), "prototype", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.prototype.js"));
                Page.ClientScript.RegisterClientScriptInclude(typeof(DiagramContainer), "scriptaculous", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.scriptaculous.js?load=builder,effects"));
                Page.ClientScript.RegisterClientScriptInclude(typeof(DiagramContainer), "effects", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.effects.js"));
                Page.ClientScript.RegisterClientScriptInclude(typeof(DiagramContainer), "builder", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.builder.js"));
                Page.ClientScript.RegisterClientScriptInclude(typeof(DiagramContainer), "modalbox", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.modalbox.js"));
                Page.ClientScript.RegisterClientScriptInclude(typeof(DiagramContainer), "tooltips", Page.ClientScript.GetWebResourceUrl(typeof(DiagramContainer), "Dalsavex.WelmeTix.Diagramming.Resources.tooltips.js"));
            }

            if (AllowBodyDragging)
            {
                // The generated handlers are joined as text across several Append calls. The
                // document.onmousemove handler is closed only by the final "} } return true; }"
                // appended below.
                jsDragging.Append("var isBodyDragging = false; var initX = 0; var initY = 0; var dragX = 0; var dragY = 0; var bDrag = 0; " + Environment.NewLine);
                // Records where the mouse went down, using pageX/pageY when present and
                // clientX/clientY otherwise. Returning true keeps the browser's default handling.
                jsDragging.Append("document.onmousedown = function(e) { " +
                    "    isBodyDragging = true; " +
                    "    if (!e) var e = window.event; " +
                    "    if (e.pageX || e.pageY) " +
                    "    { " +
                    "        initX = e.pageX; " +
                    "        initY = e.pageY; " +
                    "    } " +
                    "    else if (e.clientX || e.clientY) " +
                    "    { " +
                    "        initX = e.clientX; " +
                    "        initY = e.clientY; " +
                    "    } " +
                    "    /*window.status = 'set init: ' + initX + ',' + initY;*/ return true;} " + Environment.NewLine);
                // Ends body dragging. The move handler then ignores motion until the next
                // mouse-down.
                jsDragging.Append("document.onmouseup = function(e) { isBodyDragging = false; } " + Environment.NewLine);
                // Only every fifth move event during a drag is handled (bDrag % 5 == 0). The
                // per-node MoveNode and line-redraw calls appended in the loop below become part
                // of this handler's body.
                jsDragging.Append("document.onmousemove = function(e) { if (isBodyDragging) { bDrag++; if (bDrag % 5 == 0) { if (!e) var e = window.event; " +
                    "if (e.pageX || e.pageY) " +
                    " { " +
                    "  dragX = e.pageX; " +
                    "  dragY = e.pageY; " +
                    "} " +
                    "else if (e.clientX || e.clientY) " +
                    "{ " +
                    "  dragX = e.clientX; " +
                    "  dragY = e.clientY; " +
                    "} " +
                    " /*window.status = \"x: \" + (dragX - initX) + \", y:\" + (dragY - initY);*/ ");
            }

            // Collects the start-up statements for every node. It is registered once per diagram
            // at the end of this method.
            StringBuilder childLines = new StringBuilder();

            // Only direct children are examined. Nodes nested deeper in the child tree would get
            // no script.
            foreach (Control c in Controls)
            {
                if (c is InternalDiagramNode)
                {
                    InternalDiagramNode ctrl = (InternalDiagramNode)c;

                    // Joins the ids with spaces and then turns the spaces into commas, so
                    // ["a","b"] becomes "a,b". Any id containing a space would be split by the
                    // same replacement.
                    string parentOfIds = "";
                    foreach (string id in ctrl.ParentOfIds)
                    {
                        parentOfIds = parentOfIds + id + " ";
                    }
                    parentOfIds = parentOfIds.Trim().Replace(" ", ",");

                    string childOfIds = "";
                    foreach (string id in ctrl.ChildOfIds)
                    {
                        childOfIds = childOfIds + id + " ";
                    }
                    childOfIds = childOfIds.Trim().Replace(" ", ",");

                    // Each node's statements are wrapped in a check that its element exists, so a
                    // missing element skips them instead of raising a script error.
                    childLines.Append("if (document.getElementById('" + ctrl.NodeID + "')) { ");
                    bool autoLocked = false;

                    // Every id in ChildOfIds must name a node in this diagram's AllNodes;
                    // otherwise Find returns null and the next line throws. If any such node has
                    // AutoSnapChildrenBelow, no parent or child lines are drawn for this node.
                    foreach (string childOfId in ctrl.ChildOfIds)
                    {
                        DiagramNode childOfNode = AllNodes.Find(node => node.NodeID == childOfId);

                        if (childOfNode.AutoSnapChildrenBelow)
                        {
                            autoLocked = true;
                            break;
                        }
                    }

                    if (!autoLocked)
                    {
                        if (ctrl.DrawParentLines)
                            childLines.Append("drawParentLine('" + ctrl.NodeID + "','" + parentOfIds + "', " + ctrl.XPos + "," + ctrl.YPos + "); ");

                        if (ctrl.DrawChildLines)
                            childLines.Append("drawChildLine('" + ctrl.NodeID + "', '" + childOfIds + "', " + ctrl.XPos + "," + ctrl.YPos + "); ");
                    }

                    // For a locking node, each node it is parent of contributes its own
                    // ParentOfIds and the ChildOfIds whose nodes do not auto-snap. Both lists are
                    // keyed by that node's id, and a duplicate id in ParentOfIds throws on
                    // Dictionary.Add.
                    if (ctrl.LockChildrenToXPlaneOnDrag || ctrl.LockChildrenToYPlaneOnDrag)
                    {
                        Dictionary<string, List<string>> parIds = new Dictionary<string, List<string>>();
                        Dictionary<string, List<string>> chiIds = new Dictionary<string, List<string>>();

                        foreach (string pid in ctrl.ParentOfIds)
                        {
                            DiagramNode parentOfNode = AllNodes.Find(node => node.NodeID == pid);

                            parIds.Add(pid, new List<string>());
                            chiIds.Add(pid, new List<string>());

                            foreach (string id in parentOfNode.ParentOfIds)
                            {
                                // The check is on parentOfNode itself, so either all of its
                                // ParentOfIds are kept or none are.
                                if (!parentOfNode.AutoSnapChildrenBelow)
                                    parIds[pid].Add(id);
                            }

                            foreach (string childOfId in parentOfNode.ChildOfIds)
                            {
                                DiagramNode childOfNode = AllNodes.Find(node => node.NodeID == childOfId);

                                if (!childOfNode.AutoSnapChildrenBelow)
                                    chiIds[pid].Add(childOfId);
                            }
                        }

                        // Encodes as "key:id,id,~" per non-empty entry. If A is parent of B and B
                        // is parent of C and D, the result is "B:C,D,~". Keys with empty lists are
                        // left out.
                        StringBuilder sbParIds = new StringBuilder();

                        foreach (KeyValuePair<string, List<string>> kvp in parIds)
                        {
                            if (kvp.Value.Count > 0)
                            {
                                sbParIds.Append(kvp.Key + ":");

                                foreach (string id in kvp.Value)
                                {
                                    sbParIds.Append(id + ",");
                                }

                                sbParIds.Append("~");
                            }
                        }

                        string encodedParIds = "";

                        if (sbParIds.Length > 0)
                            encodedParIds = sbParIds.ToString().Trim();

                        StringBuilder sbChiIds = new StringBuilder();

                        foreach (KeyValuePair<string, List<string>> kvp in chiIds)
                        {
                            if (kvp.Value.Count > 0)
                            {
                                sbChiIds.Append(kvp.Key + ":");

                                foreach (string id in kvp.Value)
                                {
                                    sbChiIds.Append(id + ",");
                                }

                                sbChiIds.Append("~");
                            }
                        }

                        string encodedChiIds = "";

                        if (sbChiIds.Length > 0)
                            encodedChiIds = sbChiIds.ToString().Trim();

                        // The booleans are lowercased so they arrive as JavaScript true and false.
                        // The encoded id strings are passed quoted, and an empty string stands for
                        // no entries.
                        childLines.Append("drawLockedNodes('" + ctrl.NodeID + "','" + parentOfIds + "', " + ctrl.XPos.ToString() + ", " + ctrl.YPos.ToString() +
                            ", " + ctrl.LockChildrenToXPlaneOnDrag.ToString().ToLower() + ", " + ctrl.LockChildrenToYPlaneOnDrag.ToString().ToLower() +
                            ", " + ctrl.AutoSnapChildrenBelow.ToString().ToLower() + ", '" + encodedParIds + "','" + encodedChiIds + "'); ");
                    }

                    childLines.Append(" } ");

                    // These calls go inside the onmousemove handler begun above. Every node moves
                    // by the drag distance and its lines are redrawn from the server-side XPos and
                    // YPos known at render time.
                    if (AllowBodyDragging)
                    {
                        jsDragging.Append("MoveNode('" + ctrl.NodeID + "', '" + parentOfIds +
                            "','" + childOfIds + "', " +
                            "(dragX - initX), (dragY - initY)); " + Environment.NewLine);

                        jsDragging.Append("drawParentLine('" + ctrl.NodeID + "','" + parentOfIds + "', " + ctrl.XPos + "," + ctrl.YPos + "); " +
                            "drawChildLine('" + ctrl.NodeID + "', '" + childOfIds + "', " + ctrl.XPos + "," + ctrl.YPos + "); " + Environment.NewLine);
                    }
                }
            }

            // Polls the server by issuing a CheckingNodeStatuses callback every
            // NodeStatusCheckInterval milliseconds. The reply is passed to the client function
            // ReturnNodeStatuses.
            if (this.NodeStatusCheckInterval != -1)
                childLines.Append("setInterval(\"" + Page.ClientScript.GetCallbackEventReference(this, "'" + ((int)CallBackType.CheckingNodeStatuses).ToString() + "'", "ReturnNodeStatuses", "null") + "\", " + this.NodeStatusCheckInterval + "); ");

            if (AllowBodyDragging)
            {
                // The three closing braces end the bDrag test, the isBodyDragging test and the
                // onmousemove function. The block is registered under a per-diagram key.
                jsDragging.Append("} } return true; } " + Environment.NewLine);

                if (IsEnclosedInUpdatePanel)
                    ScriptManager.RegisterClientScriptBlock(this, typeof(DiagramContainer), "initDragScript_" + UniqueDiagramIdentifier, jsDragging.ToString(), true);
                else
                    Page.ClientScript.RegisterClientScriptBlock(typeof(DiagramContainer), "initDragScript_" + UniqueDiagramIdentifier, jsDragging.ToString(), true);
            }

            // returnClassName maps 'warning', 'info' and 'error' to the configured CSS classes.
            // Any other log type falls through the switch and returns undefined.
            StringBuilder sbLogging = new StringBuilder();

            sbLogging.Append("function returnClassName(logType) { ");
            sbLogging.Append("switch(logType) { ");
            sbLogging.Append("case 'warning': ");
            sbLogging.Append("return '" + OnWarningCssClass + "'; ");
            sbLogging.Append("case 'info': ");
            sbLogging.Append("return '" + OnInfoCssClass + "'; ");
            sbLogging.Append("case 'error': ");
            sbLogging.Append("return '" + OnErrorCssClass + "'; ");
            sbLogging.Append("} ");
            sbLogging.Append("} ");

            if (IsEnclosedInUpdatePanel)
            {
                // The key "returnClassName" is the same for every diagram, and a repeated
                // registration with the same type and key is ignored. With several containers on a
                // page, the first one's CSS classes are the ones used.
                ScriptManager.RegisterClientScriptBlock(this, typeof(DiagramContainer), "returnClassName", sbLogging.ToString(), true);
                ScriptManager.RegisterStartupScript(this, typeof(DiagramContainer), "initLoadScript_" + UniqueDiagramIdentifier, childLines.ToString(), true);
            }
            else
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(DiagramContainer), "returnClassName", sbLogging.ToString(), true);
                Page.ClientScript.RegisterStartupScript(typeof(DiagramContainer), "initLoadScript_" + UniqueDiagramIdentifier, childLines.ToString(), true);
            }

            base.OnPreRender(e);
        }

        /// <summary>
        /// Counts a child as snapped when its X equals the parent's X; Y is not compared.
        /// </summary>
        internal bool IsChildSnappedBelowParent(DiagramNode child, DiagramNode parent)
        {
            return (child.XPos == parent.XPos);
        }

        /// <summary>
        /// The first character of the argument is the CallBackType value, so only single-digit
        /// values can be told apart. The rest is the data. An empty argument makes Substring throw,
        /// and an unrecognized value leaves LastCallbackType unchanged, so the reply uses the
        /// previous kind.
        /// </summary>
        public void RaiseCallbackEvent(string eventArgument)
        {
            string data = eventArgument.Substring(1, eventArgument.Length - 1);

            switch (Convert.ToInt32(eventArgument.Substring(0, 1)))
            {
                case ((int)CallBackType.NodeBeingRepositioned):
                    LastCallbackType = CallBackType.NodeBeingRepositioned;

                    // Data is "x|y|nodeId", for example "120|40|nodeA". A non-integer coordinate,
                    // such as NaN from the browser, makes Int32.Parse throw.
                    string[] position = data.Split('|');

                    // The node is looked up across every diagram on the page, and an unknown id
                    // raises no event.
                    DiagramNode dn = ReturnDiagramNodeByNodeId(position[2]);

                    if (dn != null)
                    {
                        RaiseNodeEvent(ExecutingEvent.Repositioned, new NodeRepositionEventArgs(dn.NodeText, dn.NodeUniqueIdentifier,
                            Int32.Parse(position[0]), Int32.Parse(position[1])));
                    }
                    break;
                case ((int)CallBackType.CheckingNodeStatuses):
                    LastCallbackType = CallBackType.CheckingNodeStatuses;

                    // Keyed by NodeID, so two child nodes with the same NodeID make Add throw.
                    // Each status starts with only the node's id, unique identifier and position;
                    // NodeStatusElapsed handlers work with these objects.
                    Dictionary<string, NodeStatus> statuses = new Dictionary<string, NodeStatus>();

                    foreach (Control c in Controls)
                    {
                        if (c is InternalDiagramNode)
                        {
                            InternalDiagramNode ctrl = (InternalDiagramNode)c;
                            statuses.Add(ctrl.NodeID, new NodeStatus(ctrl.NodeID, ctrl.NodeUniqueIdentifier.ToString(), ctrl.XPos, ctrl.YPos));
                        }
                    }

                    checkNodeStatus = new NodeStatusEventArgs(statuses);

                    RaiseNodeEvent(ExecutingEvent.StatusElapsed, checkNodeStatus);
                    break;
                case ((int)CallBackType.DiagramInitialized):
                    LastCallbackType = CallBackType.DiagramInitialized;

                    // Data is "x~y" from setOffsets. The parsed offsets are stored before the
                    // event is raised, so handlers can read XOffSet and YOffSet as well as the
                    // event arguments.
                    string[] offsets = data.Split('~');

                    XOffSet = Int32.Parse(offsets[0]);
                    YOffSet = Int32.Parse(offsets[1]);

                    DiagramInitializedEventArgs initializedArgs = new DiagramInitializedEventArgs(XOffSet, YOffSet);

                    RaiseNodeEvent(ExecutingEvent.DiagramInitialized, initializedArgs);
                    break;
            }
        }

        /// <summary>
        /// Builds the reply from the kind RaiseCallbackEvent recorded. Status checks and
        /// initialization reset LastCallbackType to Undefined afterwards.
        /// </summary>
        public string GetCallbackResult()
        {
            switch (LastCallbackType)
            {
                case CallBackType.CheckingNodeStatuses:
                    StringBuilder checkMsgs = new StringBuilder();
                    StringBuilder checkIds = new StringBuilder();

                    // Relies on checkNodeStatus having been set earlier in this same callback.
                    // Node ids are joined with '|', and each message becomes "id~e~|text",
                    // "id~w~|text" or "id~i~|text" followed by '@'.
                    foreach (KeyValuePair<string, NodeStatus> kvp in checkNodeStatus.AllStatuses)
                    {
                        checkIds.Append(kvp.Key + "|");

                        if (kvp.Value.HasErrors)
                        {
                            foreach (string s in kvp.Value.Errors)
                                checkMsgs.Append(kvp.Key + "~e~|" + s.ToString() + "@");
                        }

                        if (kvp.Value.HasWarnings)
                        {
                            foreach (string s in kvp.Value.Warnings)
                                checkMsgs.Append(kvp.Key + "~w~|" + s.ToString() + "@");
                        }

                        if (kvp.Value.HasInfo)
                        {
                            foreach (string s in kvp.Value.Info)
                                checkMsgs.Append(kvp.Key + "~i~|" + s.ToString() + "@");
                        }
                    }

                    string messages = "";

                    // Drops the final '@'. With nodes A and B and one error "Down" on A, the reply
                    // is "A|B##A~e~|Down".
                    if (checkMsgs.ToString() != "")
                        messages = checkMsgs.ToString().Substring(0, checkMsgs.ToString().Length - 1);

                    LastCallbackType = CallBackType.Undefined;

                    // Removes the trailing '|'; a diagram with no nodes gives "##".
                    return checkIds.ToString().Substring(0, Math.Max(checkIds.ToString().Length - 1, 0)) + "##" + messages;
                // Initialization needs no data back, so after the reset the reply is empty.
                case CallBackType.DiagramInitialized:
                    LastCallbackType = CallBackType.Undefined;

                    return "";                    
            }

            // Reached for NodeBeingRepositioned and Undefined. Neither resets LastCallbackType,
            // and both reply with an empty string.
            return "";
        }        
    }
}
