namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 授权需要做叠板检测的回复模型, 回复的data的模型
    /// </summary>
    public class StackedBoard
    {
        /// <summary>
        /// 发送至云端进行叠板检测的时间
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 返回的授权SN
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 实际读取出来的MAC
        /// </summary>
        public string mac { get; set; }
    }
}
