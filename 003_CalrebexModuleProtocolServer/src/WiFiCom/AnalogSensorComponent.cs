using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 获取模拟传感器数值 Req
    /// </summary>
    public class AnalogSensorReq
    {
        /// <summary>
        /// 传感器名称 目前支持传感器：temp_humi
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        /// <summary>
        /// 传感器通道列表：temp_humi 时为 [0,1]，目前暂时只定义这一种传感器
        /// </summary>
        [JsonProperty(PropertyName = "ch")]
        public List<int> CH { get; set; }
    }

    /// <summary>
    /// 获取模拟传感器数值 Rsp
    /// </summary>
    public class AnalogSensorRsp : BaseRsp
    {
        /// <summary>
        /// 传感器名称 目前支持传感器：temp_humi
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        /// <summary>
        /// 传感器值，对于temp_humi传感器，value[0]代表温度值，value[1]代表湿度值
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public List<double> Value { get; set; }
    }
}
