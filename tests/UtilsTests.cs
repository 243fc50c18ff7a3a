/*
 * Checks the designer placeholder and the shared helpers of Utils and SearchUtils: hex and colour
 * conversion, date differences, text matching, tag stripping and control-tree searches.
 * SearchUtils is held to the same expected values as Utils, each with its own DateInterval enum.
 * Tree builds a fresh six-control tree for each test, because RecursivelyModifyWebControls and the
 * added Label change it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Xunit;
using Dalsavex.WelmeTix.Diagramming;
using Dalsavex.WelmeTix.Diagramming.Utilities;

public class UtilsTests
{
    [Fact]
    public void TheDesignerShowsThePlaceholderBox()
    {
        // Mono's ControlDesigner constructor is not implemented, and the method needs nothing
        // that it sets up
        DiagramDesigner designer = (DiagramDesigner)FormatterServices.GetUninitializedObject(typeof(DiagramDesigner));
        string html = designer.GetDesignTimeHtml();

        // The placeholder must be a single div that wraps the given text.
        Assert.StartsWith("<div", html);
        Assert.Contains("PIZARRA DEL EDITOR DE UNIDADES DIDACTICAS", html);
        Assert.EndsWith("</div>", html);
    }

    [Fact]
    public void HexAndColourConvertBothWays()
    {
        // Hex parsing ignores case, so 1f gives 31, and an invalid digit such as G makes the whole
        // value 0 rather than throwing.
        Assert.Equal(31, Utils.HexToInt("1f"));
        Assert.Equal(0, Utils.HexToInt("1G"));
        Assert.Equal("FF", Utils.IntToHex(255));
        Assert.Equal("100", Utils.IntToHex(256));
        Assert.Equal("0", Utils.IntToHex(0));
        // IntToHex writes uppercase without padding unless a width is given: 10 at width 2 gives
        // 0A, while 0x1234 at width 2 keeps all four digits.
        Assert.Equal("0A", Utils.IntToHex(10, 2));
        Assert.Equal("1234", Utils.IntToHex(0x1234, 2));
        // A colour string needs the leading hash; without it HexToColor gives White, and
        // ColorToHex round-trips with the hash in uppercase.
        Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), Utils.HexToColor("#FF8000").ToArgb());
        Assert.Equal(Color.White, Utils.HexToColor("FF8000"));
        Assert.Equal("#074F92", Utils.ColorToHex(Utils.HexToColor("#074F92")));
    }

    [Fact]
    public void DateDiffCountsEachInterval()
    {
        // The span is 13 days and 12 hours, so Day gives 13.5, Hour gives 13.5 × 24 = 324, Minute
        // gives 324 × 60 = 19440, and Second gives 19440 × 60 = 1166400.
        DateTime start = new DateTime(2020, 12, 31, 10, 0, 0);
        DateTime end = new DateTime(2021, 1, 13, 22, 0, 0);

        // Year, Month and Weekday each give 1 across this span, and Weekday gives -1 with the ends
        // swapped, so the sign follows the order of the arguments.
        Assert.Equal(1, Utils.DateDiff(Dalsavex.WelmeTix.Diagramming.DateInterval.Year, start, end));
        Assert.Equal(1, Utils.DateDiff(Dalsavex.WelmeTix.Diagramming.DateInterval.Month, start, end));
        Assert.Equal(1, Utils.DateDiff(Dalsavex.WelmeTix.Diagramming.DateInterval.Weekday, start, end));
        Assert.Equal(-1, Utils.DateDiff(Dalsavex.WelmeTix.Diagramming.DateInterval.Weekday, end, start));
        Assert.Equal(13.5, Utils.DateDiff(Dalsavex.WelmeTix.Diagramming.DateInterval.Day, start, end));
        Assert.Equal(324, Utils.DateDiff(Dalsavex.WelmeTix.Diagramming.DateInterval.Hour, start, end));
        Assert.Equal(19440, Utils.DateDiff(Dalsavex.WelmeTix.Diagramming.DateInterval.Minute, start, end));
        Assert.Equal(1166400, Utils.DateDiff(Dalsavex.WelmeTix.Diagramming.DateInterval.Second, start, end));

        Assert.Equal(1, SearchUtils.DateDiff(Dalsavex.WelmeTix.Diagramming.Utilities.DateInterval.Year, start, end));
        Assert.Equal(1, SearchUtils.DateDiff(Dalsavex.WelmeTix.Diagramming.Utilities.DateInterval.Month, start, end));
        Assert.Equal(1, SearchUtils.DateDiff(Dalsavex.WelmeTix.Diagramming.Utilities.DateInterval.Weekday, start, end));
        Assert.Equal(-1, SearchUtils.DateDiff(Dalsavex.WelmeTix.Diagramming.Utilities.DateInterval.Weekday, end, start));
        Assert.Equal(13.5, SearchUtils.DateDiff(Dalsavex.WelmeTix.Diagramming.Utilities.DateInterval.Day, start, end));
        Assert.Equal(324, SearchUtils.DateDiff(Dalsavex.WelmeTix.Diagramming.Utilities.DateInterval.Hour, start, end));
        Assert.Equal(19440, SearchUtils.DateDiff(Dalsavex.WelmeTix.Diagramming.Utilities.DateInterval.Minute, start, end));
        Assert.Equal(1166400, SearchUtils.DateDiff(Dalsavex.WelmeTix.Diagramming.Utilities.DateInterval.Second, start, end));
    }

    [Fact]
    public void TextHelpersCompareChunksAndStripTags()
    {
        // Chunks of the given length are compared without regard to case: Diagram and a GRAph
        // share gra, while Max shares no three-letter run with Diagram.
        Assert.True(Utils.DoStringsResembleEachOther("Diagram", "a GRAph", 3));
        Assert.False(Utils.DoStringsResembleEachOther("Diagram", "Max", 3));
        Assert.True(SearchUtils.DoStringsResembleEachOther("Diagram", "a GRAph", 3));
        Assert.False(SearchUtils.DoStringsResembleEachOther("Diagram", "Max", 3));

        // Tags are removed along with their attributes, and &nbsp; becomes a space, while &amp;
        // stays encoded.
        Assert.Equal("a b&amp;c", Utils.StripHTML("<p class=\"x\">a</p> <b>b</b>&nbsp;&amp;c"));
        Assert.Equal("a b&amp;c", SearchUtils.StripHTML("<p class=\"x\">a</p> <b>b</b>&nbsp;&amp;c"));
    }

    private static Panel Tree()
    {
        // root
        //   first (Label)
        //   inner (Panel)
        //     second (Label)
        //     button (Button)
        //   third (Label)
        Panel root = new Panel();
        root.ID = "root";
        Panel inner = new Panel();
        inner.ID = "inner";
        Label first = new Label();
        first.ID = "first";
        Label second = new Label();
        second.ID = "second";
        Label third = new Label();
        third.ID = "third";
        Button button = new Button();
        button.ID = "button";
        root.Controls.Add(first);
        root.Controls.Add(inner);
        inner.Controls.Add(second);
        inner.Controls.Add(button);
        root.Controls.Add(third);
        return root;
    }

    [Fact]
    public void UtilsSearchesTheControlTree()
    {
        Panel root = Tree();

        // Finds a control by ID at any depth, here a Button inside inner, and returns null when
        // nothing matches.
        Assert.Equal("button", Utils.RecursivelyFindControl(root, "button").ID);
        Assert.Null(Utils.RecursivelyFindControl(root, "missing"));

        // The last argument picks the nth Label in depth-first order, so second, nested in inner,
        // comes between first and third, and asking for a fourth gives null.
        Assert.Equal("first", Utils.RecursivelyFindTypeOfControl(root, typeof(Label), 0, 1).ID);
        Assert.Equal("second", Utils.RecursivelyFindTypeOfControl(root, typeof(Label), 0, 2).ID);
        Assert.Equal("third", Utils.RecursivelyFindTypeOfControl(root, typeof(Label), 0, 3).ID);
        Assert.Null(Utils.RecursivelyFindTypeOfControl(root, typeof(Label), 0, 4));

        List<Control> labels = new List<Control>();
        Utils.RecursivelyFindAllTypesOfControl(root, typeof(Label), ref labels);
        Assert.Equal(3, labels.Count);

        // With an empty filter every Label is kept, and the search over all web controls counts
        // six: root, first, inner, second, button and third.
        List<WebControl> found = new List<WebControl>();
        Utils.RecursivelyFindWebControls(root, typeof(Label), "", ref found);
        Assert.Equal(3, found.Count);

        found = new List<WebControl>();
        Utils.RecursivelyFindAllWebControls(root, "", ref found);
        Assert.Equal(6, found.Count);

        Control rootControl = root;
        // Only Labels whose ID contains ir get the attribute: first and third, but not second.
        Utils.RecursivelyModifyWebControls(ref rootControl, typeof(Label), "onclick", "go()", "ir");
        Assert.Equal("go()", ((Label)root.Controls[0]).Attributes["onclick"]);
        Assert.Equal("go()", ((Label)root.Controls[2]).Attributes["onclick"]);
        Assert.Null(((Label)root.Controls[1].Controls[0]).Attributes["onclick"]);

        // a filter keeps only the controls whose ID holds it, and a control with no ID holds none
        root.Controls.Add(new Label());
        found = new List<WebControl>();
        Utils.RecursivelyFindWebControls(root, typeof(Label), "ir", ref found);
        Assert.Equal(new string[] { "first", "third" }, found.ConvertAll(c => c.ID));
        found = new List<WebControl>();
        Utils.RecursivelyFindAllWebControls(root, "ir", ref found);
        Assert.Equal(new string[] { "first", "third" }, found.ConvertAll(c => c.ID));
        // Rerunning the change leaves the new Label at index 3, which has no ID, untouched.
        Utils.RecursivelyModifyWebControls(ref rootControl, typeof(Label), "onclick", "go()", "ir");
        Assert.Null(((Label)root.Controls[3]).Attributes["onclick"]);
    }

    [Fact]
    public void SearchUtilsSearchesTheControlTree()
    {
        // Uses the same tree and expected results as the Utils test, so the two classes must stay
        // in step.
        Panel root = Tree();

        Assert.Equal("button", SearchUtils.RecursivelyFindControl(root, "button").ID);
        Assert.Null(SearchUtils.RecursivelyFindControl(root, "missing"));

        Assert.Equal("first", SearchUtils.RecursivelyFindTypeOfControl(root, typeof(Label), 0, 1).ID);
        Assert.Equal("second", SearchUtils.RecursivelyFindTypeOfControl(root, typeof(Label), 0, 2).ID);
        Assert.Equal("third", SearchUtils.RecursivelyFindTypeOfControl(root, typeof(Label), 0, 3).ID);
        Assert.Null(SearchUtils.RecursivelyFindTypeOfControl(root, typeof(Label), 0, 4));

        List<WebControl> found = new List<WebControl>();
        SearchUtils.RecursivelyFindWebControls(root, typeof(Label), "", ref found);
        Assert.Equal(3, found.Count);

        found = new List<WebControl>();
        SearchUtils.RecursivelyFindAllWebControls(root, "", ref found);
        Assert.Equal(6, found.Count);

        Control rootControl = root;
        SearchUtils.RecursivelyModifyWebControls(ref rootControl, typeof(Label), "onclick", "go()", "ir");
        Assert.Equal("go()", ((Label)root.Controls[0]).Attributes["onclick"]);
        Assert.Equal("go()", ((Label)root.Controls[2]).Attributes["onclick"]);
        Assert.Null(((Label)root.Controls[1].Controls[0]).Attributes["onclick"]);

        // a filter keeps only the controls whose ID holds it, and a control with no ID holds none
        root.Controls.Add(new Label());
        found = new List<WebControl>();
        SearchUtils.RecursivelyFindWebControls(root, typeof(Label), "ir", ref found);
        Assert.Equal(new string[] { "first", "third" }, found.ConvertAll(c => c.ID));
        found = new List<WebControl>();
        SearchUtils.RecursivelyFindAllWebControls(root, "ir", ref found);
        Assert.Equal(new string[] { "first", "third" }, found.ConvertAll(c => c.ID));
        // Rerunning the change through SearchUtils also leaves the Label at index 3, which has no
        // ID, without the attribute.
        SearchUtils.RecursivelyModifyWebControls(ref rootControl, typeof(Label), "onclick", "go()", "ir");
        Assert.Null(((Label)root.Controls[3]).Attributes["onclick"]);
    }
}
