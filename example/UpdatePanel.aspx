<%@ Page Language="C#" Inherits="ExamplePage" %>
<%@ Register Assembly="Dalsavex.WelmeTix.Diagramming" Namespace="Dalsavex.WelmeTix.Diagramming" TagPrefix="dg" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Diagram in an UpdatePanel</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Diagram in an UpdatePanel</h1>
        <asp:ScriptManager ID="scriptManager" runat="server" />
        <asp:UpdatePanel ID="panel" runat="server">
            <ContentTemplate>
                <dg:DiagramContainer ID="diagram" runat="server" Width="600px" Height="400px" AllowBodyDragging="true"
                    OnNodeRepositioned="Diagram_NodeRepositioned" OnNodeDoubleClicked="Diagram_NodeDoubleClicked"
                    OnNodeDetailsClicked="Diagram_NodeDetailsClicked" OnNodeDeleted="Diagram_NodeDeleted"
                    OnDiagramInitialized="Diagram_DiagramInitialized" />
                <asp:Button ID="refresh" runat="server" Text="Refresh" />
                <div id="status"></div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
