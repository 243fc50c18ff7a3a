using System.Web.UI;

// The scripts, styles and images that DiagramContainer asks for with GetWebResourceUrl. Each name
// is the LogicalName that the project file embeds the file under.
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.prototype.js", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.scriptaculous.js?load=builder,effects", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.effects.js", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.builder.js", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.dom-drag.js", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.diagramming.js", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.callbackevents.js", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.modalbox.js", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.modalbox.css", "text/css")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.spinner.gif", "image/gif")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.tooltips.js", "text/javascript")]
[assembly: WebResource("Dalsavex.WelmeTix.Diagramming.Resources.tooltips.css", "text/css")]
