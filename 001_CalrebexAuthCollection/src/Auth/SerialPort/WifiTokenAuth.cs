/*
 * Builds a WifiAuthBase whose inherited isOrderAuth flag is set to false when it is constructed.
 */
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// WifiTokenAuth
    /// </summary>
    public class WifiTokenAuth : WifiAuthBase
    {
        public WifiTokenAuth()
        {
            isOrderAuth = false;
        }
    }
}
