/*
 * Two Linux 4G variants differ only in setup: Linux4GAuth turns isOrderAuth on, while
 * Linux4GTokenAuth turns it off and sets its own five-name instruction list.
 */
using System.Collections.Generic;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.TCP
{
    public class Linux4GAuth :Linux4GAuthBase
    {
        public Linux4GAuth()
        {
            this.isOrderAuth = true;
        }

    }
    public class Linux4GTokenAuth : Linux4GAuthBase
    {
        public Linux4GTokenAuth()
        {
            this.isOrderAuth = false;
            this.LinuxInstruction = new List<string>() { "country_code", "firmware_config", "boot_pic", "homekit" ,"avb_key"};
        }
       

    }
}
