namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// PlcToken授权(SerialPort): token variant of PlcAuth on the inherited Zigbee flow, so the
    /// order cloud check is skipped and the token registration and validation calls are used.
    /// </summary>
    public class PlcTokenAuth : ZigbeeAuthBase
    {
        public PlcTokenAuth()
        {
            this.isOrderAuth = false;
        }
    }
}
