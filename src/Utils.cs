/*
 * Static helpers for a web page: GDI+ drawing of small GIF images, hex and colour conversion,
 * searches of an ASP.NET control tree, loose string matching and date differences. Each image
 * maker draws into a bitmap and saves it as a GIF. It then passes the stream to MakeTransparent,
 * which makes the first opaque black palette entry transparent and hands GIF output to
 * AddGifTransparentIndex so the transparency is written into the file. HomeUrl reads
 * HttpContext.Current, so it works only during a request. The control-tree searches visit a
 * control before its children and match on exact runtime type.
 */
using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;

namespace Dalsavex.WelmeTix.Diagramming
{
    public static class Utils
    {
        #region Static Utilities
        /// <summary>
        /// Produces a 1x1 GIF. The rectangle outline makes its single pixel black, and
        /// MakeTransparent then turns that black entry transparent.
        /// </summary>
        public static MemoryStream MakeTransparentPixel()
        {
            Bitmap bitmap = new Bitmap(1, 1);

            Graphics graph = Graphics.FromImage(bitmap);
            Pen blackPen = new Pen(Color.Black);
            graph.DrawRectangle(blackPen, 0, 0, 1, 1);
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Gif);
            blackPen.Dispose(); graph.Dispose(); bitmap.Dispose();

            return Utils.MakeTransparent(ms, ImageFormat.Gif);
        }
        public static MemoryStream MakeArrow(LineDirection lineDirection, int box, Color lineColor, LineDecoration deco, int lineWidth)
        {
            // The base size is 14 pixels, and it grows for lines wider than 2 by a quarter of the
            // base (integer 3) for each extra width unit. For example, lineWidth 4 gives 14 + 2 *
            // 3 = 20.
            int size = 14;
            if (lineWidth > 2)
                size += (lineWidth - 2) * (size / 4);
            Bitmap bitmap = new Bitmap(size, size);
            Graphics graph = Graphics.FromImage(bitmap);

            // Two triangles filling the square: upTop has its apex at the top centre, and downTop
            // has its apex at the bottom centre.
            Point[] upTop = { new Point(size/2,0), new Point(0,size), new Point(size, size) };
            Point[] downTop = { new Point(0,0), new Point(size, 0), new Point(size/2, size) };

            SolidBrush brush = new SolidBrush(lineColor);
            // Up fills downTop and Down fills upTop. Any other direction leaves the bitmap blank.
            switch (lineDirection)
            {
                case LineDirection.Up:
                    graph.FillPolygon(brush, downTop);
                    break;
                case LineDirection.Down:
                    graph.FillPolygon(brush, upTop);
                    break;
            }
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Gif);
            brush.Dispose(); graph.Dispose(); bitmap.Dispose();

            return Utils.MakeTransparent(ms, ImageFormat.Gif);
        }
        /// <summary>
        /// Draws a single diagonal across a box-by-box bitmap, with the given colour and width,
        /// dotted or solid, and returns it as a transparent GIF.
        /// </summary>
        public static MemoryStream MakeLine(LineDirection lineDirection, int box, Color lineColor, LineDecoration deco, int lineWidth)
        {
            // The image is box by box
            Bitmap bitmap = new Bitmap(box, box);
            Graphics graph = Graphics.FromImage(bitmap);

            Pen pen = new Pen(lineColor);
            pen.Width = lineWidth;
            if (deco == LineDecoration.Dotted)
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            else
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

            switch (lineDirection)
            {
                case LineDirection.Up:
                    // Up runs from the top-right corner to the bottom-left, and Down runs from the
                    // top-left to the bottom-right. Other directions draw nothing.
                    graph.DrawLine(pen, box, 0, 0, box);
                    break;
                case LineDirection.Down:
                    graph.DrawLine(pen, 0, 0, box, box);
                    break;
            }
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Gif);
            pen.Dispose(); graph.Dispose(); bitmap.Dispose();

            return Utils.MakeTransparent(ms, ImageFormat.Gif);
        }
        /// <summary>
        /// Rebuilds an indexed bitmap with a copied palette whose first opaque black entry gets
        /// alpha 0. It then copies the pixel indexes unchanged and saves the result in the
        /// requested format. If no palette entry is opaque black, the input stream itself is
        /// returned.
        /// </summary>
        public static MemoryStream MakeTransparent(MemoryStream origBitmapMemoryStream, ImageFormat imagef)
        {
            Color magicColor = System.Drawing.Color.Black;
            int magicColorIndex = -1;
            int magicColorValue = magicColor.ToArgb();

            using (Bitmap origBitmap = new Bitmap(origBitmapMemoryStream))
            {
                using (Bitmap newBitmap = new Bitmap(origBitmap.Width, origBitmap.Height, origBitmap.PixelFormat))
                {
                    ColorPalette origPalette = origBitmap.Palette;
                    ColorPalette newPalette = newBitmap.Palette;

                    int i = 0;

                    foreach (Color c in origPalette.Entries)
                    {

                        // Every copied entry is forced to full opacity, so only the entry chosen
                        // below ends up transparent.
                        newPalette.Entries[i] = System.Drawing.Color.FromArgb(255, c);

                        // If black appears more than once, only its first index is made
                        // transparent: libgdiplus pads a short palette with black, after the
                        // entry that the black pixels use.
                        if (c.ToArgb() == magicColorValue && magicColorIndex == -1)
                            magicColorIndex = i;

                        ++i;
                    }
                    if (-1 == magicColorIndex)
                    {
                        return origBitmapMemoryStream;
                    }
                    else
                    {
                        newPalette.Entries[magicColorIndex] = System.Drawing.Color.FromArgb(0, magicColor);
                    }
                    newBitmap.Palette = newPalette;

                    Rectangle rect = new Rectangle(0, 0, origBitmap.Width, origBitmap.Height);

                    // Both bitmaps are locked in their own pixel format. The copy below reads one
                    // byte per pixel, so it assumes an 8-bit indexed format such as the one a
                    // decoded GIF has.
                    BitmapData origBitmapData = origBitmap.LockBits(rect, ImageLockMode.ReadOnly, origBitmap.PixelFormat);
                    BitmapData newBitmapData = newBitmap.LockBits(rect, ImageLockMode.WriteOnly, newBitmap.PixelFormat);

                    for (int row = 0; row < origBitmap.Height; row++)
                    {
                        for (int col = 0; col < origBitmap.Width; col++)
                        {
                            // Rows are addressed through Stride, because each row in memory may be
                            // padded beyond Width bytes.
                            byte b = Marshal.ReadByte(origBitmapData.Scan0, (origBitmapData.Stride * row) + col);
                            Marshal.WriteByte(newBitmapData.Scan0, (newBitmapData.Stride * row) + col, b);
                        }
                    }
                    newBitmap.UnlockBits(newBitmapData);
                    origBitmap.UnlockBits(origBitmapData);

                    MemoryStream newBitmapMemoryStream = new MemoryStream();
                    newBitmap.Save(newBitmapMemoryStream, imagef);
                    // Only GIF output gets the transparent index written into the file. Other
                    // formats are returned as saved.
                    if (imagef.Equals(ImageFormat.Gif))
                        return AddGifTransparentIndex(newBitmapMemoryStream, magicColorIndex);
                    return newBitmapMemoryStream;
                }
            }
        }
        /// <summary>
        /// libgdiplus, System.Drawing under Mono, writes no transparent index into a GIF whatever
        /// the palette's alpha says. A GIF whose image follows the header, the screen descriptor
        /// and the global colour table directly gets a Graphic Control Extension there that makes
        /// the index transparent; one that already has an extension is returned as it is.
        /// </summary>
        private static MemoryStream AddGifTransparentIndex(MemoryStream gif, int transparentIndex)
        {
            byte[] data = gif.ToArray();
            // The image data follows the 6-byte signature and the 7-byte logical screen
            // descriptor. If bit 0x80 of the packed byte at offset 10 is set, a global colour
            // table of 2^(N+1) RGB triples comes next, where N is that byte's low three bits. For
            // example, N = 7 gives 3 << 8 = 768 bytes, so imageStart is 781.
            int imageStart = 13 + ((data[10] & 0x80) != 0 ? 3 << ((data[10] & 7) + 1) : 0);
            // 0x2C is the image separator. Any other byte here means an extension or other block
            // already follows the colour table.
            if (data[imageStart] != 0x2C)
                return gif;

            MemoryStream withTransparency = new MemoryStream();
            // The signature is rewritten as GIF89a, because the Graphic Control Extension belongs
            // to that version of the format.
            withTransparency.Write(System.Text.Encoding.ASCII.GetBytes("GIF89a"), 0, 6);
            withTransparency.Write(data, 6, imageStart - 6);
            // Graphic Control Extension: introducer 0x21, label 0xF9, block size 4, packed byte 1
            // (transparency flag set), a zero delay, the transparent palette index and a block
            // terminator.
            withTransparency.Write(new byte[] { 0x21, 0xF9, 4, 1, 0, 0, (byte)transparentIndex, 0 }, 0, 8);
            withTransparency.Write(data, imageStart, data.Length - imageStart);
            // The returned stream is left positioned at its end after the writes, so callers must
            // rewind it or use ToArray before reading.
            return withTransparency;
        }
        public static string HomeUrl
        {
            get
            {
                string serverName = HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToString();
                string fullHttpPath = HttpContext.Current.Request.Url.AbsoluteUri;

                string[] urlAndQuery = fullHttpPath.Split('?');
                string pageUrl = urlAndQuery[0];

                // Get the URI up to the page
                string[] pageUrlParts = pageUrl.Split('/');
                string homeUri = "";
                for (int x = 0; x < pageUrlParts.Length; x++)
                {
                    if (x < 3)
                        homeUri += pageUrlParts[x] + "/";
                }
                // Drops the trailing slash that the loop always appends.
                homeUri = homeUri.Substring(0, homeUri.Length - 1);

                // Get the path
                string pathInfo = HttpContext.Current.Request.ServerVariables["PATH_INFO"].ToString();

                string[] pathParts = pathInfo.Split('/');
                string homePath = "";
                // Stops before the last segment, which is the page name. "/app/Default.aspx"
                // splits into "", "app" and "Default.aspx", giving "/app/".
                for (int x = 0; x < pathParts.Length - 1; x++)
                {
                    homePath += pathParts[x] + "/";
                }
                // A page at the site root leaves only "/", which becomes empty here, so the result
                // is just the scheme and host.
                if (homePath != "")
                    homePath = homePath.Substring(0, homePath.Length - 1);

                homeUri += homePath;

                return homeUri;
            }
        }
        public static string ReverseString(string inStr)
        {
            string reversed = "";
            for (int i = inStr.Length - 1; i >= 0; i--)
            {
                reversed += inStr[i];
            }
            return reversed;
        }
        /// <summary>
        /// Sums each digit times 16 raised to its place, reading from the right, with A to F worth
        /// 10 to 15 in either case. For example, "1F" gives 15 * 1 + 1 * 16 = 31. The first
        /// character that is not a hex digit makes the whole result 0, and an empty string also
        /// gives 0.
        /// </summary>
        public static int HexToInt(string hexstr)
        {
            int i;
            int intval = 0;
            hexstr = hexstr.ToUpper();
            char[] array = hexstr.ToCharArray();
            for (i = array.Length - 1; i >= 0; i--)
            {
                if (array[i] >= '0' && array[i] <= '9')
                {
                    intval += (array[i] - 48) * (int)Math.Pow(16, array.Length - 1 - i);
                }
                else
                {
                    if (array[i] >= 'A' && array[i] <= 'F')
                    {
                        intval += (array[i] - 55) * (int)Math.Pow(16, array.Length - 1 - i);
                    }
                    else
                    {
                        intval = 0;
                        break;
                    }
                }
            }
            return intval;
        }
        /// <summary>
        /// Emits hex digits from least to most significant and then reverses them. For 31 the loop
        /// yields 'F' and then '1', returning "1F". For 0 it returns "0", and for 256 it returns
        /// "100".
        /// </summary>
        public static string IntToHex(int hexint)
        {
            int i = 1;
            int j;
            string tmpstr = "";
            // The extra 15 ensures the loop runs once even for 0, so that value still produces a
            // single digit.
            while (hexint + 15 > Math.Pow(16, i - 1))
            {
                j = (int)(hexint % Math.Pow(16, i));
                j = (int)(j / Math.Pow(16, i - 1));
                if (j <= 9)
                {
                    tmpstr += (char)(j + 48);
                }
                else
                {
                    tmpstr += (char)(j + 55);
                }
                hexint -= j;
                i++;
            }
            return Utils.ReverseString(tmpstr);
        }
        /// <summary>
        /// Left-pads with zeros up to length, but never truncates: (5, 2) gives "05" and (300, 2)
        /// gives "12C".
        /// </summary>
        public static string IntToHex(int hexint, int length)
        {
            string tmpstr = IntToHex(hexint);
            string padding = "";
            if (tmpstr.Length < length)
            {
                for (int i = 0; i < length - tmpstr.Length; i++)
                {
                    padding += "0";
                }
            }
            return padding + tmpstr;
        }
        public static Color HexToColor(string hexString)
        {
            Color returnColor;
            int red = 0;
            int green = 0;
            int blue = 0;
            // Only the "#RRGGBB" form is parsed, and anything else yields White. A channel with an
            // invalid digit becomes 0 through HexToInt, so "#FF80ZZ" gives 255, 128, 0.
            if (hexString.StartsWith("#") && hexString.Length == 7)
            {
                red = Utils.HexToInt(hexString.Substring(1, 2));
                green = Utils.HexToInt(hexString.Substring(3, 2));
                blue = Utils.HexToInt(hexString.Substring(5, 2));
                returnColor = Color.FromArgb(red, green, blue);
            }
            else
            {
                returnColor = Color.White;
            }
            return returnColor;
        }
        public static string ColorToHex(Color actColor)
        {
            // Alpha is dropped. Each channel is always two digits, so HexToColor reads the output
            // back to the same RGB.
            return "#" + Utils.IntToHex(actColor.R, 2) + Utils.IntToHex(actColor.G, 2) + Utils.IntToHex(actColor.B, 2);
        }
        /// <summary>
        /// Depth-first search that checks a control before its children and returns the first
        /// control whose ID equals id, or null. Passing a null id matches the first control that
        /// has no ID.
        /// </summary>
        public static System.Web.UI.Control RecursivelyFindControl(System.Web.UI.Control root, string id)
        {
            if (root.ID == id)
                return root;

            // Search the children
            foreach (System.Web.UI.Control ctl in root.Controls)
            {
                Control found = RecursivelyFindControl(ctl, id);
                if (found != null) return found;
            }

            return null;
        }
        /// <summary>
        /// This will find all the controls of type controlToFind, no matter where they are nested in the controls,
        /// then add the eventToHandle and the function passed as eventText (a JS function) to the control type matched
        /// </summary>
        public static void RecursivelyModifyWebControls(ref Control root, Type controlToFind, string eventToHandle, string eventText, string filterID)
        {
            // If the control is of the proper type, alter it
            if (root.GetType().Equals(controlToFind))
            {
                // A null ID is treated as empty. Because IndexOf("") is 0, an empty filterID
                // selects every control of the type. The cast throws if controlToFind does not
                // derive from WebControl.
                if((root.ID ?? "").IndexOf(filterID) > -1)
                    ((WebControl)root).Attributes.Add(eventToHandle, eventText);
            }
            for (int i = 0; i < root.Controls.Count; i++)
            {
                Control ctl = root.Controls[i];
                RecursivelyModifyWebControls(ref ctl, controlToFind, eventToHandle, eventText, filterID);
            }
        }
        /// <summary>
        /// Same traversal and filter as RecursivelyModifyWebControls, but it appends matches to
        /// finder in the order visited instead of changing them.
        /// </summary>
        public static void RecursivelyFindWebControls(Control root, Type controlToFind, string filterID, ref List<WebControl> finder)
        {
            // If the control is of the proper type, collect it
            if (root.GetType().Equals(controlToFind))
            {
                if ((root.ID ?? "").IndexOf(filterID) > -1)
                    finder.Add((WebControl)root);
            }
            for (int i = 0; i < root.Controls.Count; i++)
            {
                Control ctl = root.Controls[i];
                RecursivelyFindWebControls(ctl, controlToFind, filterID, ref finder);
            }
        }
        public static void RecursivelyFindAllWebControls(Control root, string filterID, ref List<WebControl> finder)
        {
            // Only controls whose immediate base class is WebControl qualify. A control that
            // derives from WebControl through another class is skipped, although its children are
            // still searched.
            if (root.GetType().BaseType.Equals(typeof(WebControl)))
            {
                if ((root.ID ?? "").IndexOf(filterID) > -1)
                    finder.Add((WebControl)root);
            }
            for (int i = 0; i < root.Controls.Count; i++)
            {
                Control ctl = root.Controls[i];
                RecursivelyFindAllWebControls(ctl, filterID, ref finder);
            }
        }
        /// <summary>
        /// Collects every control of exactly controlToFind, ignoring subclasses and IDs, in the
        /// order it is visited.
        /// </summary>
        public static void RecursivelyFindAllTypesOfControl(Control root, Type controlToFind, ref List<Control> finder)
        {
            // If the control is of the proper type, collect it
            if (root.GetType().Equals(controlToFind))
                finder.Add(root);
            for (int i = 0; i < root.Controls.Count; i++)
            {
                Control ctl = root.Controls[i];
                RecursivelyFindAllTypesOfControl(ctl, controlToFind, ref finder);
            }
        }
        /// <summary>
        /// Returns the instance-th control of the type in visiting order, counting from 1 when the
        /// caller starts currentIndex at 0, or returns null.
        /// </summary>
        public static Control RecursivelyFindTypeOfControl(Control root, Type controlToFind, int currentIndex, int instance)
        {
            if (root.GetType().Equals(controlToFind))
            {
                currentIndex++;
                if (currentIndex == instance)
                    return root;
            }
            // Search the children
            foreach (Control ctl in root.Controls)
            {
                // currentIndex is passed by value, so a child's increments are not seen here and
                // matches are recounted below. For example, with instance 3, child A holding 2
                // matches and child B holding 1: A's search returns null, currentIndex becomes 2,
                // and B's match raises it to 3 and is returned.
                Control found = RecursivelyFindTypeOfControl(ctl, controlToFind, currentIndex, instance);
                if (found != null) return found;

                // The matches in that branch count towards the instance that is looked for
                List<Control> passed = new List<Control>();
                RecursivelyFindAllTypesOfControl(ctl, controlToFind, ref passed);
                currentIndex += passed.Count;
            }

            return null;
        }
        #region Hilitor functions

        /// <summary>
        /// Splits stringToSplit into consecutive lower-case chunks of threshold characters and
        /// returns true when any full-length chunk occurs in stringToCheck, ignoring case.
        /// "Diagram" with threshold 3 yields "dia", "gra" and "m", and only the first two are
        /// tested. A threshold of 0 throws DivideByZeroException.
        /// </summary>
        public static bool DoStringsResembleEachOther(string stringToSplit, string stringToCheck, int threshold)
        {
                char[] chars = stringToSplit.ToCharArray();
                List<string> sections = new List<string>();
                int sectionIdx = -1;
                int counter = -1;
                foreach (char character in chars)
                {
                    counter++;
                    // counter starts at -1, so the first character opens the first chunk.
                    if (counter % threshold == 0)
                    {
                        counter = 0;
                        sections.Add("");
                        sectionIdx++;
                    }
                    sections[sectionIdx] += character.ToString().ToLower();
                }
                foreach (string section in sections)
                {
                    // A shorter trailing chunk is never tested, so a string shorter than threshold
                    // always returns false.
                    if (section.Length == threshold)
                    {
                        if (stringToCheck.ToLower().IndexOf(section) > -1)
                            return true;
                    }
                }
                return false; 
        }
        public static string StripHTML(string inputString)
        {
            // The lazy match removes each tag up to its first '>'. Because '.' does not match a
            // newline, a tag that spans lines stays in the text.
            string pattern = @"<.*?>";
            string stringFixed = Regex.Replace(inputString, pattern, string.Empty);
            // Non-breaking spaces are removed rather than turned into spaces, and other entities
            // are left as they are.
            stringFixed = stringFixed.Replace("&nbsp;", "");
            return stringFixed;
        }
        #endregion Hilitor functions

        /// <summary>
        /// Returns date2 minus date1 in the requested unit, negative when date2 is earlier. Any
        /// interval not listed is measured in seconds.
        /// </summary>
        public static double DateDiff(DateInterval interval, DateTime date1, DateTime date2)
        {
            TimeSpan ts = date2.Subtract(date1);
            double returnval = 0;

            switch (interval)
            {
                case DateInterval.Year:
                    // Year and Month subtract calendar fields and ignore the rest of the date, so
                    // 31 January to 1 February is 1 month.
                    returnval = (date2.Year - date1.Year);
                    break;
                case DateInterval.Month:
                    returnval = (date2.Month - date1.Month) + (12 * (date2.Year - date1.Year));
                    break;
                case DateInterval.Weekday:
                    // Fix returns a long, so the division by 7 is integer division and gives whole
                    // weeks truncated toward zero: 20 days gives 2.
                    returnval = (Fix(ts.TotalDays)) / 7;
                    break;
                case DateInterval.Day:
                    // Day, Hour and Minute keep the fractional part, so 36 hours is 1.5 days.
                    returnval = ts.TotalDays;
                    break;
                case DateInterval.Hour:
                    returnval = ts.TotalHours;
                    break;
                case DateInterval.Minute:
                    returnval = ts.TotalMinutes;
                    break;
                default:
                    returnval = ts.TotalSeconds;
                    break;
            }
            return returnval;
        }
        /// <summary>
        /// Truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
        /// </summary>
        private static long Fix(double Number)
        {
            if (Number >= 0)
            {
                return (long)Math.Floor(Number);
            }
            return (long)Math.Ceiling(Number);
        }

        #endregion
    }
}
