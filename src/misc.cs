using System;

namespace BCReport
{
    public static class misc
    {
        #region argument parsing

        // arg gets the text before the first separator and src the text after it. With no
        // separator left, arg gets all of src and src becomes empty, which ends the callers'
        // while loops. src is assigned before arg, so a call that names one variable for both
        // leaves it holding the arg.
        public static void ExtractNextArg(ref string src, ref string arg)
        {
            ExtractNextArg(ref src, ref arg, ",");
        }

        public static void ExtractNextArg(ref string src, ref string arg, string sep)
        {
            string next;
            int indx = src.IndexOf(sep, StringComparison.Ordinal);

            if (indx < 0)
            {
                next = src;
                src = string.Empty;
            }
            else
            {
                next = src.Substring(0, indx);
                src = src.Substring(indx + sep.Length);
            }
            arg = next;
        }

        public static void RemoveAll_CRLFBELL(ref string xs1)
        {
            xs1 = xs1.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\a", string.Empty);
        }

        // Returns the text inside "20230912[...]" and removes that group, with the space before
        // it, from xs1. Without the group it returns "" and leaves xs1 as it was.
        public static string ExtractAndRemove_20230912_optionsStr(ref string xs1)
        {
            int start = xs1.IndexOf("20230912[", StringComparison.Ordinal);
            if (start < 0)
                return string.Empty;
            int end = xs1.IndexOf(']', start);
            if (end < 0)
                return string.Empty;

            string options = xs1.Substring(start + 9, end - start - 9);
            if (start > 0 && xs1[start - 1] == ' ')
                start--;
            xs1 = xs1.Remove(start, end + 1 - start);
            return options;
        }

        public static bool NoSeikoRTC(string xoptions)
        {
            return MyStringExtensionsToTry.Contains(xoptions, "noSeikoRTC");
        }

        #endregion argument parsing

        #region hex and BCD

        // The two hex digits at xindex as a value 0..255.
        public static int AsciiHextoByte(string xs1, int xindex)
        {
            return Convert.ToInt32(xs1.Substring(xindex, 2), 16);
        }

        // xs1 is YYMMDDWWHHMMSS. The date is "20YY-MM-DD" with dashoption, else "MM/DD/20YY";
        // the time is "HH:MM:SS".
        public static void Convert_BCD_YYMMDDWWHHMMSS_to_date_time_strings(string xs1, ref string xdate, ref string xtime, bool dashoption)
        {
            string century = GetSystemCentury().ToString();
            string yy = xs1.Substring(0, 2);
            string mm = xs1.Substring(2, 2);
            string dd = xs1.Substring(4, 2);

            if (dashoption)
            {
                xdate = century + yy + "-" + mm + "-" + dd;
            }
            else
            {
                xdate = mm + "/" + dd + "/" + century + yy;
            }
            xtime = xs1.Substring(8, 2) + ":" + xs1.Substring(10, 2) + ":" + xs1.Substring(12, 2);
        }

        // The unit's clock reply MMDDYYHHMMSSWW becomes YYMMDDWWHHMMSS.
        public static void Convert_BCD_MMDDYYHHMMSS_to_BCD_YYMMDDWWHHMMSS(ref string xs1)
        {
            xs1 = xs1.Substring(4, 2) + xs1.Substring(0, 4) + xs1.Substring(12, 2) + xs1.Substring(6, 6);
        }

        public static int GetSystemCentury()
        {
            return DateTime.Now.Year / 100;
        }

        #endregion hex and BCD

        public static int UnitDataLogTickSecondsFromMultiplier(int xmultiplier)
        {
            return 15 * xmultiplier;
        }
    }
}
