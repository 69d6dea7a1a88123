namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// Token授权需要做叠板检测的回复模型, 回复的data的模型
    /// </summary>
    public class StackedBoard_Token
    {
        /// <summary>
        /// 发送至云端进行叠板检测的时间
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 授权MAC
        /// </summary>
        public string mac { get; set; }
    }
}
