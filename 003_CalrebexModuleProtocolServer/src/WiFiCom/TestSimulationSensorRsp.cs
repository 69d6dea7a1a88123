/*
 * Two integer readings, S1 and S2, under matching JSON names. Unlike most replies here, it does
 * not derive from BaseRsp.
 */
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    public class TestSimulationSensorRsp
    {
        /// <summary>
        /// 传感器1的数值
        /// </summary>
        [JsonProperty(PropertyName = "S1")]
        public int S1 { get; set; }
        /// <summary>
        /// 传感器2的数值
        /// </summary>
        [JsonProperty(PropertyName = "S2")]
        public int S2 { get; set; }
    }
}
