/*
 * Checks that RaiseNodeEvent hands a handler the very argument object it was given, and that the
 * images from the Line handler follow their query string. LineImage runs the handler in a
 * hand-built HttpContext and decodes its output as a Bitmap. DrawnPixels collects every
 * non-transparent pixel, so the tests can count and colour-check what was drawn.
 */
using System;
using System.Collections.Generic;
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

        // Assert.Same checks identity, so a copied argument object would fail.
        Assert.Same(sent, got);
    }

    [Fact]
    public void TheDecoNumberOfALineImageGivesItsDecoration()
    {
        // a dotted line leaves gaps, so it colours fewer pixels than the solid one
        Assert.True(DrawnPixels(LineImage("col=FF0000&dir=down&box=40&deco=1&wid=1")).Count < DrawnPixels(LineImage("col=FF0000&dir=down&box=40&deco=0&wid=1")).Count);
    }

    [Fact]
    public void LineImagesAreDrawnInTheColourAskedForOnATransparentGround()
    {
        Bitmap line = LineImage("col=CC0000&dir=up&box=20&deco=0&wid=1");
        List<Color> drawn = DrawnPixels(line);

        // up runs from the top right to the bottom left
        Assert.True(line.GetPixel(19, 1).A > 0 && line.GetPixel(1, 19).A > 0 && line.GetPixel(0, 0).A == 0 && line.GetPixel(19, 19).A == 0);
        // A diagonal across the 20-pixel image lands between these bounds.
        Assert.True(drawn.Count > 10 && drawn.Count < 100);
        foreach (Color c in drawn)
            Assert.True(Math.Abs(c.R - 0xCC) < 8 && c.G < 8 && c.B < 8, c.ToString());

        // an up arrow is a triangle that points down
        Bitmap arrow = LineImage("col=333333&dir=up&box=20&deco=0&wid=1&arrow=true");
        Assert.True(arrow.GetPixel(0, 0).A > 0 && arrow.GetPixel(7, 12).A > 0 && arrow.GetPixel(0, 12).A == 0);
        Assert.Equal(0, LineImage("transparent=true").GetPixel(0, 0).A);
    }

    internal static Bitmap LineImage(string query)
    {
        MemoryStream output = new MemoryStream();
        // The request targets the handler path with the given query string; the response writes to
        // a StringWriter, but the filter set below captures the bytes.
        HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Dalsavex.WelmeTix.Diagramming.ashx", query), new HttpResponse(new StringWriter()));
        context.Response.Filter = output;
        new Line().ProcessRequest(context);
        // Flush pushes the buffered output through the filter into the MemoryStream.
        context.Response.Flush();

        return new Bitmap(new MemoryStream(output.ToArray()));
    }

    internal static List<Color> DrawnPixels(Bitmap image)
    {
        List<Color> drawn = new List<Color>();
        // An alpha above zero marks a drawn pixel, since untouched pixels stay transparent.
        for (int x = 0; x < image.Width; x++)
            for (int y = 0; y < image.Height; y++)
                if (image.GetPixel(x, y).A > 0) drawn.Add(image.GetPixel(x, y));
        return drawn;
    }
}
