/*
 * Builds a ZigbeeAuthBase with isOrderAuth false, so Auth uses TokenRegister, TokenCloudCheck and
 * the extra read-backs.
 */
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// ZigbeeToken授权(SerialPort)
    /// </summary>
    public class ZigbeeTokenAuth : ZigbeeAuthBase
    {
        public ZigbeeTokenAuth()
        {
            this.isOrderAuth = false;
        }
    }
}
