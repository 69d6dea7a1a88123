namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// SubgzTokenAuth SubGz Token授权
    /// </summary>
    public class SubgzTokenAuth : ZigbeeAuthBase
    {
        /// <summary>
        /// Runs the token-based flow: no cloud parameter check and token registration.
        /// </summary>
        public SubgzTokenAuth()
        {
            // 标识非订单授权
            isOrderAuth = false;
        }
    }
}
