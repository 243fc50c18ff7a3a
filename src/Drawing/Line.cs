/*
 * Serves a GIF image for a diagram line or arrow, built from query-string values on each request.
 * A transparent request gets a single transparent pixel from Utils. Otherwise the direction, box,
 * hex color, decoration number and width are parsed and passed to Utils.MakeArrow or
 * Utils.MakeLine, and the stream that comes back is copied to the response.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Drawing;

namespace Dalsavex.WelmeTix.Diagramming.Drawing
{
    public class Line : IHttpHandler
    {
        // just an HTTP handler for line and arrow images
        public void ProcessRequest(HttpContext context)
        {
            // get the thing ready for output and send the output headers

            context.Response.Buffer = true;
            // Clearing after buffering is enabled drops anything already queued, so the GIF bytes
            // are the only body content.
            context.Response.Clear();
            context.Response.ContentType = "image/gif";

            // A missing or unparseable transparent or arrow value lands in the empty catch and
            // leaves the flag false; for example, transparent=yes is treated as false.
            bool isTransp = false;
            try
            {
                isTransp = bool.Parse(context.Request.QueryString["transparent"].ToString());
            }
            catch { }


            bool isArrow = false;
            try
            {
                isArrow = bool.Parse(context.Request.QueryString["arrow"].ToString());
            }
            catch
            {
            }

            if (isTransp)
            {
                // if it is transparent dont bother to work out what it is
                // just send a transparent pixel
                MemoryStream transparentPixel = Utils.MakeTransparentPixel();
                transparentPixel.WriteTo(context.Response.OutputStream);
            }
            else
            {
                // work out what direction...

                LineDirection lineDirType = LineDirection.Undefined;
                // Only the exact lowercase strings up and down are recognised, and any other dir
                // leaves LineDirection.Undefined. dir, box, col, deco and wid have no guard, so
                // each must be present, and box, deco and wid must be numeric, whenever the image
                // is not transparent.
                string dirStr = context.Request.QueryString["dir"].ToString();
                switch (dirStr)
                {
                    case "up":
                        lineDirType = LineDirection.Up;
                        break;
                    case "down":
                        lineDirType = LineDirection.Down;
                        break;
                }

                int box = int.Parse(context.Request.QueryString["box"].ToString());
                // col arrives without the leading hash, so col=FF0000 becomes #FF0000 before
                // conversion.
                Color drawColour = Utils.HexToColor("#" + context.Request.QueryString["col"].ToString());

                LineDecoration lineDecorationType = StringEnum.NumToEnum<LineDecoration>(int.Parse(context.Request.QueryString["deco"].ToString()));

                int lineWidth = int.Parse(context.Request.QueryString["wid"].ToString());

                MemoryStream output = null;
                if (isArrow)
                {
                    output = Utils.MakeArrow(lineDirType, box, drawColour, lineDecorationType, lineWidth);
                }
                else
                    output = Utils.MakeLine(lineDirType, box, drawColour, lineDecorationType, lineWidth);

                output.WriteTo(context.Response.OutputStream);
            }
        }
        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET use a fresh handler instance for each request
                // instead of pooling this one.
                return false;
            }
        }
    }
}
