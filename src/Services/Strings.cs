/*
 * Returns the text between the first occurrence of start and the next occurrence of end after it,
 * or null on any null argument or missing marker.
 */
using System;
using System.Linq;

namespace mibeTec.Services
{
    public static class Strings
    {
        public static string GetBetween(string source, string start, string end)
        {
            if (source != null && start != null && end != null
                && source.Contains(start) && source.Contains(end))
            {
                int Start, End;
                Start = source.IndexOf(start, 0) + start.Length;
                End = source.IndexOf(end, Start);
                if (End < 0)
                    return null;
                // For "a[b]c" with "[" and "]", Start is 2 and End is 3, so the result is "b".
                return source.Substring(Start, End - Start);
            }

            return null;
        }
    }
}
