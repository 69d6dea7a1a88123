/*
 * Batch request naming an orderCode and a stationCode, with every SN packed into the single sns
 * string.
 */
namespace ElleLin
{
    public class StationBatchResetReq : BaseRequest
    {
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
    }
}
