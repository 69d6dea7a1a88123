/*
 * Classic Bluetooth authorization that keeps all base behaviour and only picks the non-order mode.
 */
using Newtonsoft.Json;
using System.IO.Ports;
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// 经典蓝牙授权
    /// </summary>
    public class BluetoothTokenAuth : BluetoothAuthBase
    {
        public BluetoothTokenAuth()
        {
            // Turns off order-based authorization for this variant.
            isOrderAuth = false;
        }
    }
}
