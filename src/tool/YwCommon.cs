namespace com.rallarex.working.tool
{
    public class ErrorCode
    {
        public int errorCode { get; set; }
        public string errorMsg { get; set; }
    }
}
