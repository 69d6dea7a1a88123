using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// Holds only the relay action enum; no request fields are declared here.
    /// </summary>
    public class TestElectricMachineryReq
    {
        /// <summary>
        /// The numeric values are the codes sent to the device, so reordering or renumbering
        /// members changes what the motor does.
        /// </summary>
        public enum RelayActionType
        {
            /// <summary>
            /// 正转
            /// </summary>
            PositiveRotation = 0,
            /// <summary>
            /// 反转
            /// </summary>
            Reversal = 1,
            /// <summary>
            /// 停止
            /// </summary>
            Stop = 2,
            /// <summary>
            /// 反复 “正转-停-反转-停”
            /// </summary>
            Repeated = 3,
        }
    }
}
