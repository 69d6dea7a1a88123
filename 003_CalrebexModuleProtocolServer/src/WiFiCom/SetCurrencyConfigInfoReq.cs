/*
 * Models for writing and reading one keyed configuration entry. The set and get requests have the
 * same four fields: type, key, value and encode. Both replies extend BaseRsp with key, errCode and
 * errMsg strings, and only the get reply also returns value.
 */
using Newtonsoft.Json;
using System;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 设置通用配置信息
    /// </summary>
    public class SetCurrencyConfigInfoRsp : BaseRsp
    {
        /// <summary>
        /// Key echoed back in the set reply, so the caller can match it to the request.
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// The error code is a string rather than a number, so compare it as text.
        /// </summary>
        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }

        [JsonProperty(PropertyName = "errMsg")]
        public string ErrMsg { get; set; }
    }

    /// <summary>
    /// 设置通用配置信息
    /// </summary>
    public class SetCurrencyConfigInfoReq
    {
        /// <summary>
        /// Int with no initializer, so an unset type is serialized as 0.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Null when unset; Newtonsoft writes it as JSON null under its default settings.
        /// </summary>
        [JsonProperty(PropertyName = "encode")]
        public string Encode { get; set; }
    }

    /// <summary>
    /// 读取通用配置信息
    /// </summary>
    public class GetCurrencyConfigInfoReq
    {
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// The read request also sends value, which is null unless the caller sets it.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "encode")]
        public string Encode { get; set; }
    }

    /// <summary>
    /// 读取通用配置信息
    /// </summary>
    public class GetCurrencyConfigInfoRsp : BaseRsp
    {
        /// <summary>
        /// Value read back for the key; it is a string whatever the requested type.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }

        [JsonProperty(PropertyName = "errMsg")]
        public string ErrMsg { get; set; }
    }
}
