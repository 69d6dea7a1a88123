/*
 * Carries a device MAC and its UUID as plain strings.
 */
namespace Calrebex.AuthCollection.Model
{
    public class AuthDataRsp
    {
        /// <summary>
        /// 形如AABBCCDDEEFF的mac地址字符串
        /// </summary>
        public string Mac { get; set; }

        public string Uuid { get; set; }
    }
}
