namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 请求云端的数据
    /// </summary>
    public class CloudAuthReqModel
    {
        /// <summary>
        /// SN
        /// </summary>
        public string sn;

        /// <summary>
        /// cloud token from burn server
        /// </summary>
        public string tokenId;

        /// <summary>
        /// For cloud log tracking
        /// </summary>
        public string requestId;

        /// <summary>
        /// sft版本号
        /// </summary>
        public string sftVersion = "";

        /// <summary>
        /// 站点代码
        /// </summary>
        public string stationCode = "";

        /// <summary>
        /// mac
        /// </summary>
        public string mac = "";

        /// <summary>
        /// 工序代码
        /// </summary>
        public string nodeCode = "";

        /// <summary>
        /// muid
        /// </summary>
        public string muid = "";

        /// <summary>
        /// 芯片ID号
        /// </summary>
        public string chipId = "";
    }
}
