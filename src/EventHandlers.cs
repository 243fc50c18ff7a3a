using Dalsavex.WelmeTix.Diagramming;

namespace Dalsavex.WelmeTix.Diagramming
{
    /// <summary>
    /// Summary description for NodeDoubleClickedEventHandler.
    /// </summary>
    public delegate void NodeDoubleClickedEventHandler(object o, NodeDetailsEventArgs e);
	
	/// <summary>
	/// Summary description for NodeCheckStatusEventHandler.
	/// </summary>
    public delegate void NodeCheckStatusEventHandler(object o, NodeStatusEventArgs e);

	/// <summary>
	/// Summary description for NodeDetailsClickedEventHandler.
	/// </summary>
    public delegate void NodeDetailsClickedEventHandler(object o, NodeDetailsEventArgs e);

	/// <summary>
	/// Summary description for NodeDeleteClickedEventHandler.
	/// </summary>
    public delegate void NodeDeleteClickedEventHandler(object o, NodeDetailsEventArgs e);

	/// <summary>
	/// Summary description for DiagramInitializedEventHandler.
	/// </summary>
	public delegate void DiagramInitializedEventHandler(object o, DiagramInitializedEventArgs e);

	/// <summary>
	/// Summary description for NodeRepositionedEventHandler.
	/// </summary>
	public delegate void NodeRepositionedEventHandler(object o, NodeRepositionEventArgs e);
} //Namespace Dalsavex.WelmeTix.Diagramming
