using System.Drawing;
using System.IO;
using System.Web;
using Xunit;
using Dalsavex.WelmeTix.Diagramming;
using Dalsavex.WelmeTix.Diagramming.Drawing;

public class StringEnumTests
{
    [Fact]
    public void RaiseNodeEventCallsTheHandlerAttachedToTheEvent()
    {
        DiagramContainer dc = new DiagramContainer();
        NodeDetailsEventArgs got = null;
        dc.NodeDoubleClicked += delegate(object o, NodeDetailsEventArgs e) { got = e; };
        NodeDetailsEventArgs sent = new NodeDetailsEventArgs("n1", "Node 1", 1, "");

        dc.RaiseNodeEvent(ExecutingEvent.DoubleClicked, sent);

        Assert.Same(sent, got);
    }

    [Fact]
    public void TheDecoNumberOfALineImageGivesItsDecoration()
    {
        // a dotted line leaves gaps, so it colours fewer pixels than the solid one
        Assert.True(LinePixels("col=FF0000&dir=down&box=40&deco=1&wid=1") < LinePixels("col=FF0000&dir=down&box=40&deco=0&wid=1"));
    }

    internal static int LinePixels(string query)
    {
        MemoryStream output = new MemoryStream();
        HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Dalsavex.WelmeTix.Diagramming.ashx", query), new HttpResponse(new StringWriter()));
        context.Response.Filter = output;
        new Line().ProcessRequest(context);
        context.Response.Flush();

        Bitmap image = new Bitmap(new MemoryStream(output.ToArray()));
        int count = 0;
        for (int x = 0; x < image.Width; x++)
            for (int y = 0; y < image.Height; y++)
            {
                Color c = image.GetPixel(x, y);
                if (c.A > 0 && (c.R | c.G | c.B) != 0) count++;
            }
        return count;
    }
}
