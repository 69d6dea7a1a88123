namespace ElleLin
{
    /// <summary>
    /// Common part of every cloud reply; each reply declares its own result.
    /// </summary>
    public class BaseResponse
    {
        public bool success { get; set; }
        public string errorCode { get; set; }
        public string errorMsg { get; set; }
        public long t { get; set; }
        public string status { get; set; }
    }
}
