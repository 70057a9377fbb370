/*
 * Tests whether one string holds another, comparing ordinal char codes, ignoring culture.
 */
using System;

namespace BCReport
{
    public static class MyStringExtensionsToTry
    {
        public static bool Contains(string xsource, string xvalue)
        {
            return xsource.IndexOf(xvalue, StringComparison.Ordinal) >= 0;
        }
    }
}
