/*
 * Gives a control a fixed design-time preview by overriding the designer's HTML with a light grey,
 * centred, padded box of static text.
 */
using System.Drawing.Design;
using System.Web;
using System.Web.UI.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Dalsavex.WelmeTix.Diagramming
{
	/// <summary>
	/// Summary description for DiagramDesigner.
	/// </summary>
	public class DiagramDesigner : System.Web.UI.Design.ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			// The markup is constant, so the preview never reflects the control's properties or
			// content.
			return "<div width=\"300px\" height=\"300px\" style=\"background-color:#F8F8F8;text-align:center;padding:10px 10px 10px 10px;\">" +
				"PIZARRA DEL EDITOR DE UNIDADES DIDACTICAS" + "</div>";
		}
	} //DiagramDesigner
} //Namespace Dalsavex.WelmeTix.Diagramming
