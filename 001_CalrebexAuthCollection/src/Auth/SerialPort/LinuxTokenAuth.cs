/*
 * Token authorization variant that only clears the inherited isOrderAuth flag in its constructor.
 */
namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// 后台功能创建的Token授权方式
    /// </summary>
    public class LinuxTokenAuth : LinuxAuthBase
    {
        public LinuxTokenAuth()
        {
            this.isOrderAuth = false;
        }
    }
}
