/*
 * Plain data classes with public fields and no logic, for a device authorization resource request
 * and its response. The request sends uuid, tokenId and extParam, all as strings.
 * DeviceAuthResAssignRsp puts a DeviceAuthResAssignModel in its result field. That model nests the
 * register center, PSK, device certificate, local certificate and Matter resource objects. Field
 * names such as register_center are spelled exactly as they stand, so any name-based mapping uses
 * them as written.
 */
namespace ElleLin
{
    public class DeviceAuthResAssignReq : BaseRequest
    {
        /*
         * 授权码uuid
         */
        public string uuid;

        /*
         * 令牌ID
         */
        public string tokenId;

        /*
         * 扩展参数，目前支持：id=2的工序，sl=1或sl=4
         */
        public string extParam;
    }

    /// <summary>
    /// Holds sl and two public key strings, each beside an int named crc32 after it. Nothing here
    /// links a key to its int, so keeping each pair consistent is up to whoever fills the object.
    /// </summary>
    public class ExtParamModel
    {
        public int sl;// 安全登记级别

        public string publicKeyMtls;

        public int crc32PublicKeyMtls;

        public string publicKeyMatter;

        public int crc32PublicKeyMatter;
    }

    /// <summary>
    /// Any of these five nested objects stays null if it is never set, so readers must check each
    /// one before use.
    /// </summary>
    public class DeviceAuthResAssignModel
    {
        public DeviceAuthResAssignPskRegisterCenter register_center;
        public DeviceAuthResAssignPsk psk;
        public DeviceAuthResAssignPskCertificate device_certificate;
        /// <summary>
        /// Algorithm, curve and hash are free-form strings, and the key is a point given as x and y
        /// strings, so no format is enforced here.
        /// </summary>
        public LocalCertificate local_certificate;
        public MatterResource matter_resource;
    }

    public class DeviceAuthResAssignPsk
    {
        public string pskKey;
    }

    public class DeviceAuthResAssignPskCertificate
    {
        public string deviceCrt;
        public int crc32DeviceCrt;
    }

    public class LocalCertificate
    {
        public string algorithm;
        public string curve;
        public string hash;
        public PublicKeyModel publicKey;
        public PublicKeySignModel publicKeySign;
        /// <summary>
        /// Sign and publicKeySign share the PublicKeySignModel type, so each one is an r and s pair
        /// held as strings.
        /// </summary>
        public PublicKeySignModel sign;
    }

    public class PublicKeySignModel
    {
        public string r;
        public string s;

    }

    public class PublicKeyModel
    {
        public string x;
        public string y;

    }

    /// <summary>
    /// The four addresses are separate numbered fields rather than a list, so a fifth address would
    /// need a new field.
    /// </summary>
    public class DeviceAuthResAssignPskRegisterCenter
    {
        public string code;
        public bool pub;
        public string url0;
        public string url1;
        public string url2;
        public string url3;
        public string ca;
    }

    public class MatterResource
    {
        public MatterPayload matterPayload;
        public MatterSpakeParam spakeParam;
        public string dacCrt;
        public int crc32DacCrt;
        public string paiCrt;
        public int crc32PaiCrt;
        public string cd;
    }

    public class MatterPayload
    {
        public string productName;
        public string partNumber;
        public string vendorName;
        public int hardwareVersion;
        public int productId;
        public string uniqueDeviceId;
        public string hardwareVersionString;
        public int customFlow;
        public string serialNumber;
        public int version;
        public int vendorId;
        public int discoveryCapabilities;
        public int discriminator;
        public int passcode;
        public string mSVS;
        /// <summary>
        /// MSV is a uint while the other numbers are int, so it can hold values up to 4294967295
        /// but no negatives.
        /// </summary>
        public uint mSV;

    }

    /// <summary>
    /// Salt, w0 and l are kept as strings, and iterations is the only numeric member.
    /// </summary>
    public class MatterSpakeParam
    {
        public string salt;
        public int iterations;
        public string w0;
        public string l;
    }

    /// <summary>
    /// Result keeps its default of null when it is never assigned.
    /// </summary>
    public class DeviceAuthResAssignRsp : BaseResponse
    {
        public DeviceAuthResAssignModel result;
    }
}
