<%@ Page Language="C#" Inherits="ExamplePage" %>
<%@ Register Assembly="Dalsavex.WelmeTix.Diagramming" Namespace="Dalsavex.WelmeTix.Diagramming" TagPrefix="dg" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Diagram</title>
    <style type="text/css">
        .nodeError { background-color: #FDD; }
        .nodeWarning { background-color: #FFEBB0; }
        .nodeInfo { background-color: #DDEEFF; }
        .deleteNode { width: 12px; height: 12px; background-color: #C00; cursor: pointer; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Diagram</h1>
        <dg:DiagramContainer ID="diagram" runat="server" Width="600px" Height="400px" NodeStatusCheckInterval="3000"
            OnErrorCssClass="nodeError" OnWarningCssClass="nodeWarning" OnInfoCssClass="nodeInfo"
            OnNodeRepositioned="Diagram_NodeRepositioned" OnNodeDoubleClicked="Diagram_NodeDoubleClicked"
            OnNodeDetailsClicked="Diagram_NodeDetailsClicked" OnNodeDeleted="Diagram_NodeDeleted"
            OnNodeStatusElapsed="Diagram_NodeStatusElapsed" OnDiagramInitialized="Diagram_DiagramInitialized" />
        <div id="status"></div>
        <%= LogHtml() %>
    </form>
</body>
</html>
