/*
 * Response adding one string result to the BaseResponse members.
 */
namespace ElleLin
{
    public class GetAuhMacBySNRsp : BaseResponse
    {
        public string result;
    }
}
