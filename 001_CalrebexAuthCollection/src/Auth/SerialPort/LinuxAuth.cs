/*
 * Linux-device authorization that keeps all base behaviour and only picks the order-based mode.
 */
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Server;
using Calrebex.Module;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public class LinuxAuth: LinuxAuthBase
    {
        public LinuxAuth()
        {
            // Turns on order-based authorization for this variant.
            isOrderAuth = true;
        }
    }
}
