/*
 * Constructs a Bluetooth authorizer with the inherited isOrderAuth flag set true.
 */
namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public class BluetoothAuth : BluetoothAuthBase
    {
        public BluetoothAuth()
        {
            isOrderAuth = true;
        }

    }
}
