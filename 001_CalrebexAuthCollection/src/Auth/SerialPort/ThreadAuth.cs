/*
 * Thread authorization variant that only sets isOrderAuth to true when constructed.
 */
namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// ThreadAuth Thread授权 
    /// </summary>
    public class ThreadAuth : ThreadAuthBase
    {
        public ThreadAuth()
        {
            // 标识订单授权
            isOrderAuth = true;
        }
    }
}
