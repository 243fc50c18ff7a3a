/*
 * Gives the diagram pages a sample four-node graph kept in session, plus handlers for the
 * diagram's events. OnLoad builds the list once per session and page type, and hands it to the
 * diagram on every request before the base Load runs. The handlers fill event arguments with modal
 * HTML, scripts or statuses, drop a deleted node and its links, or add lines to a short session
 * log that LogHtml renders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Dalsavex.WelmeTix.Diagramming;
using Dalsavex.WelmeTix.Diagramming.Drawing;

/// <summary>
/// What the example's two pages share: the node list that each page keeps in session under a key
/// of its own and hands to the diagram on every request, and a plain handler on each event.
/// </summary>
public class ExamplePage : Page
{
    /// <summary>
    /// Keyed on the runtime page type, so each derived page keeps its own list.
    /// </summary>
    private string NodesKey
    {
        get { return "nodes_" + GetType().Name; }
    }

    private string LogKey
    {
        get { return "log_" + GetType().Name; }
    }

    protected DiagramContainer Diagram
    {
        // Searches the control tree on every access; without a control with ID diagram, OnLoad
        // fails on null.
        get { return (DiagramContainer)Utils.RecursivelyFindControl(this, "diagram"); }
    }

    protected override void OnLoad(EventArgs e)
    {
        // Built only on a session's first request for this page type; later requests reuse the
        // stored list.
        if (Session[NodesKey] == null)
            Session[NodesKey] = CreateNodes();

        // Set before base.OnLoad so that Load handlers already see the nodes.
        Diagram.AllNodes = (List<DiagramNode>)Session[NodesKey];

        base.OnLoad(e);
    }

    private static DiagramNode CreateNode(string nodeID, int uniqueIdentifier, string text, string description, string imageUrl, int x, int y)
    {
        // The link lists start empty for Link to fill; every node gets the same 110 by 70 pixel
        // box and colours.
        DiagramNode node = new DiagramNode(imageUrl, text, description, nodeID, uniqueIdentifier, x, y, new List<string>(), new List<string>());
        node.Width = Unit.Pixel(110);
        node.Height = Unit.Pixel(70);
        node.BackColor = Color.White;
        node.ForeColor = Color.FromArgb(0xE8, 0xF0, 0xFF);
        node.BorderColor = Color.FromArgb(0x33, 0x66, 0x99);
        return node;
    }

    private static void Link(DiagramNode parent, DiagramNode child)
    {
        // Records the edge on both ends: Link(start, plan) puts plan in start.ParentOfIds and
        // start in plan.ChildOfIds.
        parent.ParentOfIds.Add(child.NodeID);
        child.ChildOfIds.Add(parent.NodeID);
    }

    private static List<DiagramNode> CreateNodes()
    {
        DiagramNode start = CreateNode("start", 1, "Start", "Where the work starts", "/images/start.png", 245, 10);
        start.LockChildrenToXPlaneOnDrag = true;

        DiagramNode plan = CreateNode("plan", 2, "Plan", "The plan, text centred on its image", "/images/stage.png", 40, 150);
        plan.TextPlacement = TextPosition.CenteredOnImage;

        DiagramNode build = CreateNode("build", 3, "Build", "Builds, with its own red dotted right-angled lines", "/images/task.png", 430, 150);
        build.NodeLineColor = "CC0000";
        build.NodeLineType = LineType.RightAngle;
        build.NodeLineDecoration = LineDecoration.Dotted;

        DiagramNode test = CreateNode("test", 4, "Test", "Two levels down, with details and delete", "/images/task.png", 300, 290);
        test.DetailsButtonText = "Details";
        test.DeleteNodeCssClass = "deleteNode";

        // Start has children plan and build, and build has test, which sits two levels below
        // start.
        Link(start, plan);
        Link(start, build);
        Link(build, test);

        return new List<DiagramNode>(new DiagramNode[] { start, plan, build, test });
    }

    private void Note(string line)
    {
        if (Session[LogKey] == null)
            Session[LogKey] = new List<string>();

        List<string> log = (List<string>)Session[LogKey];
        log.Add(line);
        // Keeps a window of ten lines: the eleventh line added pushes out the oldest.
        if (log.Count > 10)
            log.RemoveAt(0);
    }

    protected string LogHtml()
    {
        StringBuilder sb = new StringBuilder("<ul id=\"log\">");
        if (Session[LogKey] != null)
        {
            foreach (string line in (List<string>)Session[LogKey])
                sb.Append("<li>" + HttpUtility.HtmlEncode(line) + "</li>");
        }
        sb.Append("</ul>");
        return sb.ToString();
    }

    private string ShowStatus(string text)
    {
        // Returns a script statement, not HTML; the handlers queue it to set the status element in
        // the browser.
        return "document.getElementById('status').innerHTML = '" + text + "'";
    }

    protected void Diagram_NodeDoubleClicked(object o, NodeDetailsEventArgs e)
    {
        DiagramNode node = Diagram.ReturnDiagramNodeByNodeId(e.NodeID);

        e.ModalDialogueHtmlToDisplay = "<h3>" + HttpUtility.HtmlEncode(node.NodeText) + "</h3><p>" + HttpUtility.HtmlEncode(node.NodeDescription) + "</p>";
        e.ModalDialogueWidth = Unit.Pixel(320);
        e.ModalDialogueHeight = Unit.Pixel(160);
        // For the build node, the status reads Showing Build when the modal opens and Closed Build
        // when it closes.
        e.ScriptsToExecuteOnModalWindowShown.Add(ShowStatus("Showing " + node.NodeText));
        e.ScriptsToExecuteOnModalWindowClose.Add(ShowStatus("Closed " + node.NodeText));
    }

    protected void Diagram_NodeDetailsClicked(object o, NodeDetailsEventArgs e)
    {
        StringBuilder sb = new StringBuilder("<h3>Details of " + HttpUtility.HtmlEncode(e.NodeName) + "</h3><ul>");
        foreach (string line in e.Log)
        {
            // Empty lines are skipped so that they add no blank items.
            if (line != "")
                sb.Append("<li>" + HttpUtility.HtmlEncode(line) + "</li>");
        }
        sb.Append("</ul>");

        e.ModalDialogueHtmlToDisplay = sb.ToString();
    }

    protected void Diagram_NodeDeleted(object o, NodeDetailsEventArgs e)
    {
        // Removes the node, then strips its ID from every remaining node's link lists so that no
        // edge still names it.
        Diagram.AllNodes.RemoveAll(delegate(DiagramNode node) { return node.NodeID == e.NodeID; });

        foreach (DiagramNode node in Diagram.AllNodes)
        {
            node.ParentOfIds.Remove(e.NodeID);
            node.ChildOfIds.Remove(e.NodeID);
        }
    }

    protected void Diagram_NodeStatusElapsed(object o, NodeStatusEventArgs e)
    {
        NodeStatus status;

        // TryGetValue skips any ID absent from AllStatuses; each present node gets one line per
        // call.
        if (e.AllStatuses.TryGetValue("plan", out status))
            status.Info.Add("Plan stands at " + status.XPosCurrent + "," + status.YPosCurrent);
        if (e.AllStatuses.TryGetValue("test", out status))
            status.Warnings.Add("Test waits for Build");
        if (e.AllStatuses.TryGetValue("build", out status))
            status.Errors.Add("Build failed");
    }

    protected void Diagram_NodeRepositioned(object o, NodeRepositionEventArgs e)
    {
        Note("NodeRepositioned " + e.NodeName + " to " + e.X + "," + e.Y);
    }

    protected void Diagram_DiagramInitialized(object o, DiagramInitializedEventArgs e)
    {
        Note("DiagramInitialized at " + e.XOffSet + "," + e.YOffSet);
    }
}
