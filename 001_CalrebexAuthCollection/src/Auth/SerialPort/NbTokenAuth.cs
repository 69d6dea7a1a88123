/*
 * WifiAuthBase variant for token authorization; its constructor clears the inherited isOrderAuth
 * flag.
 */
namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// 后台功能创建的Token授权方式
    /// </summary>
    public class NbTokenAuth : WifiAuthBase
    {
        public NbTokenAuth()
        {
            this.isOrderAuth = false;
        }
    }
}
