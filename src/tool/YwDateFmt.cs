/*
 * Returns the current UTC time as whole milliseconds since the Unix epoch; the cast drops any
 * fractional millisecond.
 */
using System;

namespace com.rallarex.working.tool
{
    public class YwDateFmt
    {
        private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long GetMillisecondsSince1970()
        {
            return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
        }
    }
}
