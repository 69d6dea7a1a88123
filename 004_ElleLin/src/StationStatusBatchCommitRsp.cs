/*
 * Response adding one int result to the BaseResponse members.
 */
namespace ElleLin
{
    public class StationStatusBatchCommitRsp : BaseResponse
    {
        /*
         * 0 表示重置失败;1 表示重置成功
         */
        public int result;
    }
}
