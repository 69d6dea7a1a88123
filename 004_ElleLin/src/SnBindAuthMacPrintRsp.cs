/*
 * Result is typed object, so its JSON shape isn't fixed by this class.
 */
namespace ElleLin
{
    public class SnBindAuthMacPrintRsp : BaseResponse
    {
        public object result;
    }
}
