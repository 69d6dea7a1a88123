/*
 * WifiAuthBase variant whose constructor turns the isOrderAuth flag on.
 */
namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public class NbAuth : WifiAuthBase
    {
        public NbAuth()
        {
            isOrderAuth = true;
        }
    }
}
