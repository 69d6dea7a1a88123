/*
 * Sets up a WifiAuthBase variant whose only change is turning isOrderAuth on.
 */
namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public class WifiAuth : WifiAuthBase
    {
        public WifiAuth()
        {
            isOrderAuth = true;
        }

    }

}
