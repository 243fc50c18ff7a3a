/*
 * Provides static helpers for walking an ASP.NET control tree, plus a few string and date
 * utilities. The tree walkers recurse depth first from a root, testing the root before its
 * children. They either return the first hit, collect hits into a list the caller owns, or add an
 * attribute to each hit. RecursivelyFindTypeOfControl keeps its count across branches with
 * Utils.RecursivelyFindAllTypesOfControl. The remaining helpers do chunked substring matching, tag
 * stripping and date differences in a chosen unit.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalsavex.WelmeTix.Diagramming.Utilities
{
    static public class SearchUtils
    {
        /// <summary>
        /// This is a pre-order search: the root is tested first, then each child subtree in order.
        /// It returns the first control whose ID equals id by ordinal comparison, or null when
        /// nothing matches.
        /// </summary>
        public static Control RecursivelyFindControl(Control root, string id)
        {
            if (root.ID == id)
                return root;

            foreach (Control ctl in root.Controls)
            {
                Control found = RecursivelyFindControl(ctl, id);
                if (found != null) 
                    return found;
            }

            return null;
        }
        /// <summary>
        /// Only controls of exactly controlToFind, not its subclasses, whose ID contains filterID
        /// get the attribute, so controlToFind must be a WebControl type or the cast fails. A
        /// control without an ID is compared as an empty string instead of throwing.
        /// </summary>
        public static void RecursivelyModifyWebControls(ref Control root, Type controlToFind, string eventToHandle, string eventText, string filterID)
        {

            if (root.GetType().Equals(controlToFind))
            {
                if ((root.ID ?? "").IndexOf(filterID) > -1)
                    ((WebControl)root).Attributes.Add(eventToHandle, eventText);
            }

            for (int i = 0; i < root.Controls.Count; i++)
            {
                // The child goes into a local because a ref argument must be a variable, not an
                // indexer result.
                Control ctl = root.Controls[i];
                RecursivelyModifyWebControls(ref ctl, controlToFind, eventToHandle, eventText, filterID);
            }
        }

        /// <summary>
        /// Uses the same walk and filter as RecursivelyModifyWebControls, but appends matches to
        /// finder in pre-order. finder must already exist, and it keeps any earlier contents.
        /// </summary>
        public static void RecursivelyFindWebControls(Control root, Type controlToFind, string filterID, ref List<WebControl> finder)
        {

            if (root.GetType().Equals(controlToFind))
            {
                if ((root.ID ?? "").IndexOf(filterID) > -1)
                    finder.Add((WebControl)root);
            }

            for (int i = 0; i < root.Controls.Count; i++)
            {
                Control ctl = root.Controls[i];
                RecursivelyFindWebControls(ctl,controlToFind,filterID,ref finder);
            }
        }
        public static void RecursivelyFindAllWebControls(Control root, string filterID, ref List<WebControl> finder)
        {

            // BaseType must be WebControl itself, so only classes deriving directly from
            // WebControl are collected. Plain WebControl instances and types that derive from a
            // subclass of it are skipped.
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
        /// instance is 1-based: call with currentIndex 0 and instance 2 to get the second match in
        /// pre-order.
        /// </summary>
        public static Control RecursivelyFindTypeOfControl(Control root, Type controlToFind, int currentIndex, int instance)
        {
            if (root.GetType().Equals(controlToFind))
            {
                currentIndex++;
                if (currentIndex == instance)
                    return root;
            }
            
            foreach (Control ctl in root.Controls)
            {
                // currentIndex is passed by value, so matches counted inside a failed branch do
                // not come back from the call; the helper below recounts that branch and adds the
                // result. For example, when seeking instance 2 with one match inside the first
                // child's subtree and the second child itself a match, the count is 1 after the
                // first branch and 2 at the second child, which is returned.
                Control found = RecursivelyFindTypeOfControl(ctl, controlToFind, currentIndex, instance);
                if (found != null) 
                    return found;

                // The matches in that branch count towards the instance that is looked for
                List<Control> passed = new List<Control>();
                Utils.RecursivelyFindAllTypesOfControl(ctl, controlToFind, ref passed);
                currentIndex += passed.Count;
            }

            return null;
        }

        /// <summary>
        /// Cuts stringToSplit into consecutive lowercase chunks of threshold characters and returns
        /// true if any full-length chunk occurs in the lowercased stringToCheck; a shorter trailing
        /// chunk is ignored. For example, with threshold 3, Abcdefg gives abc, def and g, and only
        /// abc and def are searched.
        /// </summary>
        public static bool DoStringsResembleEachOther(string stringToSplit, string stringToCheck, int threshold)
        {
            char[] stringToSplitChars = stringToSplit.ToCharArray();
            List<string> stringBits = new List<string>();
            int index = -1;
            int bitIndex = -1;
            foreach (char character in stringToSplitChars)
            {
                index++;

                // index is reset to 0 each time it reaches a multiple of threshold, so the first
                // character always opens a chunk. A threshold of 0 throws DivideByZeroException
                // here.
                if (index % threshold == 0)
                {
                    index = 0;
                    stringBits.Add("");
                    bitIndex++;
                }
                stringBits[bitIndex] += (character.ToString().ToLower());

            }

            foreach (string bit in stringBits)
            {
                if (bit.Length == threshold)
                {
                    if (stringToCheck.ToLower().IndexOf(bit) > -1)
                        return true;
                }
            }

            // An empty stringToSplit produces no chunks and ends here with false.
            return false;
        }
        public static string StripHTML(string inputString)
        {
         // The non-greedy match removes each tag separately. Because . does not match a newline, a
         // tag split across lines stays. &nbsp; is deleted rather than turned into a space, so
         // <b>a</b>&nbsp;b becomes ab.
         string pattern = @"<.*?>";
         string output = Regex.Replace(inputString, pattern, string.Empty);
         output = output.Replace("&nbsp;", "");
         return output;
        }

        public static double DateDiff(DateInterval interval, DateTime date1, DateTime date2)
        {
            TimeSpan ts = date2 - date1;
            double diff;
            switch (interval)
            {
                // Year and Month compare calendar fields and ignore the day. So 31 December to 1
                // January of the next year gives 1 year, and 1 - 12 + 12 = 1 month.
                case DateInterval.Year:
                    {
                        diff = date2.Year - date1.Year;
                        break;
                    }
                case DateInterval.Month:
                    {
                        diff = date2.Month - date1.Month + (12 * (date2.Year - date1.Year));
                        break;
                    }
                case DateInterval.Weekday:
                    {
                        // Counts whole weeks, truncated toward zero: 10 days gives 1, and minus 10
                        // days gives -1.
                        diff = Fix(ts.TotalDays / 7);
                        break;
                    }
                case DateInterval.Day:
                    {
                        // Day, Hour and Minute return fractional totals, while any interval not
                        // listed falls through to total seconds.
                        diff = ts.TotalDays;
                        break;
                    }
                case DateInterval.Hour:
                    {
                        diff = ts.TotalHours;
                        break;
                    }
                case DateInterval.Minute:
                    {
                        diff = ts.TotalMinutes;
                        break;
                    }
                default:
                    {
                        diff = ts.TotalSeconds;
                        break;
                    }
            }
            return diff;
        }
        /// <summary>
        /// Truncates toward zero, so 2.7 gives 2 and -2.7 gives -2.
        /// </summary>
        static long Fix(double Number)
        {
            if (Number >= 0)
            {
                return (long)Math.Floor(Number);
            }
            else
                return (long)Math.Ceiling(Number);
        }

      }
	}
