/*
 * Request and response shapes for device material issued by the cloud: signatures over a hash for
 * BLE mesh and sweeper devices, a module signature for a MAC and firmware name, a device
 * certificate with its private key, a resource address by instruction, a hotspot PIN and name, and
 * the text of an error code. Every request extends BaseRequest and every response extends
 * BaseResponse, with its payload in result. The module and sweeper replies share SignResult, a
 * single string, while the BLE mesh reply returns a structured signature together with a public
 * key.
 */
using System.Collections.Generic;

namespace ElleLin
{
    public class GetBleMeshSignReqParas : BaseRequest
    {
        public string uuid { get; set; }
        public string hash { get; set; }
    }

    public class GetBleMeshSignRspParas : BaseResponse
    {
        public BleMeshSignResult result { get; set; }
    }

    public class BleMeshSignResult
    {
        public PublicKeySignModel sign { get; set; }
        public PublicKeyModel publicKey { get; set; }
    }

    /// <summary>
    /// 模组签名（firmwareName 如 "calrebex_zigbee"）
    /// </summary>
    public class GetModuleSignReqParas : BaseRequest
    {
        public string mac { get; set; }
        public string tokenId { get; set; }
        public string firmwareName { get; set; }
    }

    public class GetModuleSignRspParas : BaseResponse
    {
        public SignResult result { get; set; }
    }

    public class SignResult
    {
        public string sign { get; set; }
    }

    public class GetSweeperSignReqParas : BaseRequest
    {
        public string uuid { get; set; }
        public string hash { get; set; }
    }

    public class GetSweeperSignRspParas : BaseResponse
    {
        public SignResult result { get; set; }
    }

    public class DeviceCertificateByUuidReq : BaseRequest
    {
        public string uuid { get; set; }
        public string tokenId { get; set; }
    }

    public class DeviceCertificateByUuidRsp : BaseResponse
    {
        public DeviceCertificateResult result { get; set; }
    }

    public class DeviceCertificateResult
    {
        public string certificateContent { get; set; }
        public string privateKey { get; set; }
        /// <summary>
        /// These CRC32 checksums are stored as signed int, so a checksum with its top bit set
        /// appears negative, e.g. 0xFFFFFFFF as -1; cast both sides the same way before comparing
        /// with a computed checksum.
        /// </summary>
        public int crc32CertificateContent { get; set; }
        public int crc32PrivateKey { get; set; }
    }

    /// <summary>
    /// 按指令（lock_boot_pic、lock_file）取资源
    /// </summary>
    public class GetResByInstructionReq : BaseRequest
    {
        public string tokenId { get; set; }
        public string instruct { get; set; }
    }

    public class GetResByInstructionRsq : BaseResponse
    {
        public ResInfoResult result { get; set; }
    }

    /// <summary>
    /// info 为资源文件的下载地址
    /// </summary>
    public class ResInfoResult
    {
        public string info { get; set; }
    }

    public class HPReq : BaseRequest
    {
        public string tokenId { get; set; }
        public string uuid { get; set; }
        /// <summary>
        /// Each ParaMode entry names one instruction whose data the request asks for.
        /// </summary>
        public List<ParaMode> extParam { get; set; }
    }

    public class ParaMode
    {
        public string instruction { get; set; }
    }

    public class HPRsp : BaseResponse
    {
        public HotSpotPinResult result { get; set; }
    }

    public class HotSpotPinResult
    {
        public PinHotspotModel pin_hotspot { get; set; }
    }

    public class PinHotspotModel
    {
        public string pin { get; set; }
        /// <summary>
        /// pin and hotspotName arrive together in this one object, nested under pin_hotspot in the
        /// result.
        /// </summary>
        public string hotspotName { get; set; }
    }

    /// <summary>
    /// 错误码详情，lang 为 "zh" 或 "en"
    /// </summary>
    public class GetErrorCodeInfoReq : BaseRequest
    {
        public string code { get; set; }
        public string lang { get; set; }
    }

    public class GetErrorCodeInfoRsp : BaseResponse
    {
        public ErrorCodeInfoResult result { get; set; }
    }

    public class ErrorCodeInfoResult
    {
        public string code { get; set; }
        public string desc { get; set; }
    }
}
