/*
 * Produces a new random GUID as a string in its default hyphenated 36-character form.
 */
using System;

namespace com.rallarex.working.tool
{
    public class YwSerial
    {
        public static string NewUUID()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
