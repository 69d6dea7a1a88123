/*
 * Empty request base type; deriving from it adds no JSON members.
 */
namespace Calrebex.Module.ProtocolServer.ZigbeeCom
{
    public class BaseReq
    {
        public BaseReq()
        {
        }
    }
}
