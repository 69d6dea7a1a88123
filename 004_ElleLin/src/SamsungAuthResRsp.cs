/*
 * Response whose result is a JSON string. SamsungAuthResModel gives one typed shape for that
 * content: a deviceInfo holding key, serial and firmware strings.
 */
namespace ElleLin
{
    public class SamsungAuthResRsp : BaseResponse
    {
        public string result; // json格式返回,详细请参考Samsung文档 
    }

    // result：返回数据格式
    public class SamsungAuthResModel
    {
        public DeviceAuthInfoRes deviceInfo;
    }

    public class DeviceAuthInfoRes
    {
        public string privateKey;
        public string serialNumber;
        public string publicKey;
        public string firmwareVersion;
    }

}
