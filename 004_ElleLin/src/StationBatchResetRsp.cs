/*
 * Response whose result nests a requestId string and an int amount inside an inner class.
 */
namespace ElleLin
{
    public class StationBatchResetRsp : BaseResponse
    {
        public StationBatchResetResult result;
        public class StationBatchResetResult
        {
            public string requestId;
            public int amount;
        }
    }
}
