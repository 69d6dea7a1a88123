/*
 * Response adding one int result, which is 0 when it is never set.
 */
namespace ElleLin
{
    public class ProcessCommitRsp : BaseResponse
    {
        public int result;
    }
}
