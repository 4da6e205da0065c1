/*
 * Plain data holders for results: ErrorCode carries a numeric code and a message, and PkgVo
 * extends it with a file count, two string lists and raw response text.
 */
using System.Collections.Generic;

namespace com.rallarex.working.tool
{
    public class ErrorCode
    {
        public int errorCode { get; set; }
        public string errorMsg { get; set; }
    }

    public class PkgVo : ErrorCode
    {
        public int pkgFileCnt { get; set; }
        public List<string> pkgIDs { get; set; }
        public List<string> pkgNames { get; set; }
        public string pureResponse { get; set; }
    }
}
