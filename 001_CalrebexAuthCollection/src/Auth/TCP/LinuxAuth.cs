
/*
 * Sets isOrderAuth to true and otherwise adds nothing to LinuxAuthBase.
 */
namespace Calrebex.AuthCollection.Auth.TCP
{
    public class LinuxAuth : LinuxAuthBase
    {
        public LinuxAuth()
        {
            this.isOrderAuth = true;
        }
    }
}
