/*
 * Builds a ZigbeeAuthBase with isOrderAuth true, which selects CloudAuthCheck, Register and
 * CloudCheck.
 */
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public class ZigbeeAuth : ZigbeeAuthBase
    {
        public ZigbeeAuth()
        {
            this.isOrderAuth = true;
        }
    }
}
