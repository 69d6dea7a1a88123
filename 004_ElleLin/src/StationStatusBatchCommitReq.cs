/*
 * Like StationBatchResetReq, this packs all SNs into one sns string. It adds a requestId and an
 * int status to apply at the station.
 */
namespace ElleLin
{
    public class StationStatusBatchCommitReq : BaseRequest
    {
        /*
        * 请求ID，成功则返回请求ID，通过请求ID重置工序状态
        */
        public string requestId;

        /*
        * 工单号 
        */
        public string orderCode;
        
        /*
         * 批量SN
         */
       public string sns;

        /*
        * 工序编码 
        */
        public string stationCode;

       /*
        * 状态
        */
        public int status;

    }
}
