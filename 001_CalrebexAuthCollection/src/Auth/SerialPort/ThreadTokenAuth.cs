/*
 * Sets up a ThreadAuthBase variant with isOrderAuth off and five fixed instruction names.
 */
using System.Collections.Generic;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public class ThreadTokenAuth : ThreadAuthBase
    {
        public ThreadTokenAuth()
        {
            isOrderAuth = false;
            // This runs after the base constructor, so it overwrites any list the base assigned.
            WifiInstruction = new List<string>() { "firmware_config", "country_code", "pin_hotspot", "matter", "homekit" };
        }
    }
}
