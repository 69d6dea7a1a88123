namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// Check Code before reading Message; MessageDetail holds the failure reason.
    /// </summary>
    public class AuthResultModel
    {
        /// <summary>
        /// 0表示烧录成功, -1表示未知错误, 其他表示异常代码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 烧录结果信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 烧录失败后的原因
        /// </summary>
        public string MessageDetail { get; set; }
    }
}
