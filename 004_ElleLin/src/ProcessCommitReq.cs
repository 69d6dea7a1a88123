/*
 * Request committing an int status for one SN at one station in a work order, tagged with a
 * requestId. All members are auto-properties with no validation.
 */
namespace ElleLin
{
    public class ProcessCommitReq : BaseRequest
    {
        /*
        * 工单号
        */
        public string workOrderCode
        {
            get;
            set;
        }

        /*
        * 设备SN
        */
        public string sn
        {
            get;
            set;
        }

        /*
        * 工序编码
        */
        public string stationCode
        {
            get;
            set;
        }

        /*
        * 请求ID
        */
        public string requestId
        {
            get;
            set;
        }

        /*
        * 状态
        */
        public int status
        {
            get;
            set;
        }
    }
}
