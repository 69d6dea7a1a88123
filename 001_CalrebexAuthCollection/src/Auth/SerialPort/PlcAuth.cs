/*
 * ZigbeeAuthBase variant that adds nothing beyond a constructor setting the inherited isOrderAuth
 * flag to true.
 */
using Newtonsoft.Json;
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;
using Calrebex.AuthCollection.Code;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public class PlcAuth : ZigbeeAuthBase
    {
        public PlcAuth()
        {
            this.isOrderAuth = true;
        }
    }
}
