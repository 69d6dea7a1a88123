/*
 * Wraps each command of the module's serial protocol in a virtual method that forwards to the
 * inherited SendData. Each method passes the command byte (or 0xF0 plus a two-byte sub-command), a
 * request object or null, and its own retry settings, then returns SendData's success flag with
 * the parsed reply in an out parameter. Only SwitchTestMode decodes reply bytes itself. Multi-step
 * transfers (download start, data packets, end check, and the partitioned 0x1C writes) must be
 * sequenced by the caller, because no state is kept between calls. This alias makes GetLOTid parse
 * its reply into the BleCom reply type.
 */
using GetLOTidRsp = Calrebex.Module.ProtocolServer.BleCom.GetLOTidRsp;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// Wi-Fi/Thread/NB 模组串口协议（帧头 55 AA、协议类型 0x01 沿用 ComServerBase 的默认值）。
    /// 0x12、0x13、0x1C 以及 0xF0 的 00 11/00 12、01 05/01 06、20 01 由调用方给出；
    /// 其余命令字沿用 BLE/Zigbee 服务的编号，全部列在下面的命令字表中。
    /// </summary>
    public class WiFiComServer : ComServerBase
    {
        #region 命令字表
        /// <summary>进入测试模式，无请求体，应答为能力字节（见 SwitchTestMode）</summary>
        public const byte CMD_SWITCH_TEST_MODE = 0x00;
        /// <summary>读 MAC 和 muid，应答 {ret,mac,muid}</summary>
        public const byte CMD_GET_MAC_AND_MUID = 0x01;
        /// <summary>写配置信息，请求为 JSON 对象，应答 {ret}</summary>
        public const byte CMD_SET_CONFIG_INFO = 0x03;
        /// <summary>读配置信息，应答 ConfigInfoReqAndRsp</summary>
        public const byte CMD_GET_CONFIG_INFO = 0x04;
        /// <summary>模组复位</summary>
        public const byte CMD_MODULE_RESET = 0x05;
        /// <summary>主固件指纹，应答 {ret,firmName,firmVer}</summary>
        public const byte CMD_GET_MASTER_FIRMWARE_FINGER = 0x06;
        /// <summary>写主 MAC，请求 {mac}，应答 {ret}</summary>
        public const byte CMD_SET_MASTER_MAC = 0x07;
        /// <summary>参数文件分包传输，请求为原始字节，应答 {ret}</summary>
        public const byte CMD_PARAMETRIC_FILE_TRANSFER = 0x09;
        /// <summary>读 RF 标志位，应答 {ret}</summary>
        public const byte CMD_GET_CHECK_RF = 0x0B;
        /// <summary>下载配置文件参数，请求 {len,crc32}，应答 {ret}</summary>
        public const byte CMD_DOWNLOAD_FILE = 0x0C;
        /// <summary>结束并校验文件，请求 {len,crc32}，应答 {ret}</summary>
        public const byte CMD_END_OR_CHECK_FILE = 0x0D;
        /// <summary>写国家码，请求 {country}，应答 {ret}</summary>
        public const byte CMD_SET_COUNTRY_CODE = 0x0E;
        /// <summary>读国家码，应答 {ret,country}</summary>
        public const byte CMD_GET_COUNTRY_CODE = 0x0F;
        /// <summary>写 Homekit 信息，请求 SetHomekitAtokenReq，应答 {ret}</summary>
        public const byte CMD_SET_HOMEKIT_ATOKEN = 0x10;
        /// <summary>读 Homekit 信息，应答 GetHomekitAtokenRsp</summary>
        public const byte CMD_GET_HOMEKIT_ATOKEN = 0x11;
        /// <summary>加密芯片初始化，应答 {randomA,selChipID,authCode1}</summary>
        public const byte CMD_ENCRYPT_CHIP_INIT = 0x14;
        /// <summary>读 Lot Id，应答 {ret,lotid}</summary>
        public const byte CMD_GET_LOT_ID = 0x15;
        /// <summary>读扫地机签名 Hash，应答 {ret,hash}</summary>
        public const byte CMD_READ_SWEEPER_SIGN_HASH = 0x16;
        /// <summary>读 efuse uuid，应答 {ret,uuid,Authkey}</summary>
        public const byte CMD_GET_EFUSE_UUID = 0x18;
        /// <summary>
        /// 通用数据读写（key/value 存储），请求体的 type 即 OperationType：
        /// 0 单次写 {key,value,encode}，1 分区写开始 {key,size}，2 分区数据 {key,value,offset}，
        /// 3 分区写结束 {key,crc32}，4 读 {key} 应答 {ret,key,value}，5 读 CRC32 {key} 应答 {ret,key,crc32}
        /// </summary>
        public const byte CMD_UNIVERSAL_DATA = 0x1C;
        /// <summary>扩展命令，后跟两字节子命令</summary>
        public const byte CMD_EXTEND = 0xF0;
        /// <summary>产测通用写入，请求 {testItem,value}，应答 {ret}</summary>
        public static readonly byte[] SUB_PRODUCTION_GENERY_WRITE = new byte[] { 0x00, 0x1B };
        /// <summary>产测通用读取，请求 {testItem,type,value}，应答 {ret,testItem,type,value}</summary>
        public static readonly byte[] SUB_PRODUCTION_GENERY_READ = new byte[] { 0x00, 0x1C };
        /// <summary>产测文件下载开始，请求 {len,crc32,fileType,fileName}，应答 {ret}</summary>
        public static readonly byte[] SUB_PRODUCT_DOWNLOAD_FILE = new byte[] { 0x20, 0x01 };
        /// <summary>产测文件数据包，请求为原始字节，应答为 JSON 字节 {ret}</summary>
        public static readonly byte[] SUB_PRODUCT_PARAMETRIC_FILE_TRANSFER = new byte[] { 0x20, 0x02 };
        /// <summary>产测文件结束校验，请求 {len,crc32,fileType,fileName}，应答 {ret}</summary>
        public static readonly byte[] SUB_PRODUCT_END_OR_CHECK_FILE = new byte[] { 0x20, 0x03 };
        #endregion

        /// <summary>
        /// 切换到测试模式
        /// 应答为能力字节：
        /// 字节0：NeedWriteMac（3 表示固件需要写 MAC）；
        /// 字节1：AboutType；
        /// 字节2：B0 NB产品、B1 加密芯片、B2 PSK、B3 新GPIO、B4 设备证书、B5 国家码V2、B6 本地认证；
        /// 字节3：SL（没有该字节时为 -1）。
        /// </summary>
        public virtual bool SwitchTestMode(out EnterTestModeRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 200, int receiveRetryInterval = 50)
        {
            // The reply object is created before anything is sent, so the out value is never null,
            // even when the method returns false.
            rsp = new EnterTestModeRsp();
            // Using byte[] as the reply type asks SendData for the raw payload instead of a JSON
            // object, because the capability reply is positional bytes. There is no request body,
            // and the default of 200 receive retries at interval 50 gives this command a much
            // larger wait budget than the usual 3 at 300.
            bool succe = SendData<BaseReq, byte[]>(CMD_SWITCH_TEST_MODE, null, out byte[] rspData, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
            // A send or receive failure returns false with rsp left at its freshly constructed
            // values.
            if (!succe)
                return false;
            // An empty payload counts as failure even when the transfer succeeded, because byte 0
            // is the one field that is always required.
            if (rspData == null || rspData.Length == 0)
                return false;

            // 解析数据
            rsp.NeedWriteMac = rspData[0];
            // Later bytes are optional, and each length check guards one index. A 1-byte reply
            // such as {0x03} sets only NeedWriteMac; every other field keeps whatever the new
            // object started with.
            if (rspData.Length >= 2)
                rsp.AboutType = rspData[1];
            // Byte 2 is a bit mask read one bit per flag. For example, 0x22 has bits 0x02 and 0x20
            // set, so only IsChip and IsSupportCountryCodeV2 become true.
            if (rspData.Length >= 3)
            {
                rsp.IsNBProduct = ((rspData[2] & 0x01) == 0x01);
                rsp.IsChip = ((rspData[2] & 0x02) == 0x02);
                rsp.IsPskkey = ((rspData[2] & 0x04) == 0x04);
                rsp.IsNewGPIO = ((rspData[2] & 0x08) == 0x08);
                rsp.IsDeviceCertificate = ((rspData[2] & 0x10) == 0x10);
                rsp.IsSupportCountryCodeV2 = ((rspData[2] & 0x20) == 0x20);
                // Only bits 0 to 6 are tested, so bit 7 (0x80) of byte 2 has no effect here.
                rsp.IsSupportLocalAuthAuthen = ((rspData[2] & 0x40) == 0x40);
            }
            // Byte 3 is copied as is. With a 4-byte reply {0x03,0x01,0x22,0x05}, SL becomes 5.
            if (rspData.Length >= 4)
                rsp.SL = rspData[3];

            // Any bytes after index 3 are ignored.
            return true;
        }

        /// <summary>
        /// 读取MAC和muid
        /// </summary>
        public virtual bool GetMacAndMuid(out GetMacAndMuidRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // No request body, and the JSON reply is parsed straight into GetMacAndMuidRsp by
            // SendData.
            return SendData<BaseReq, GetMacAndMuidRsp>(CMD_GET_MAC_AND_MUID, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 写主MAC
        /// </summary>
        public virtual bool SetMasterMac(SetMasterMacReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The request object is serialized as the JSON body, and only the common reply fields
            // come back.
            return SendData<SetMasterMacReq, BaseRsp>(CMD_SET_MASTER_MAC, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 获取主固件指纹
        /// </summary>
        public virtual bool GetMasterFirmwareFinger(out GetMasterFirmwareFingerRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, GetMasterFirmwareFingerRsp>(CMD_GET_MASTER_FIRMWARE_FINGER, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 加密芯片初始化
        /// </summary>
        public virtual bool EncryptChipInit(out EncryptChipInitRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // Sends no body; the reply fields are the chip's initial values named in the command
            // table.
            return SendData<BaseReq, EncryptChipInitRsp>(CMD_ENCRYPT_CHIP_INIT, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取RF标志位
        /// </summary>
        public virtual bool GetCheckRf(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int receiveRetryInterval = 60)
        {
            // Only the common reply fields come back, so the caller reads the RF result from them.
            return SendData<BaseReq, BaseRsp>(CMD_GET_CHECK_RF, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// NB读取RF标志位
        /// </summary>
        public virtual bool NB_GetCheckRf(out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int receiveRetryInterval = 60)
        {
            // Sends exactly the same command byte, body and retry defaults as GetCheckRf, so the
            // two methods differ only in name and in which one a subclass overrides.
            return SendData<BaseReq, BaseRsp>(CMD_GET_CHECK_RF, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取Lot Id
        /// </summary>
        public virtual bool GetLOTid(out GetLOTidRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The reply type here comes from the using alias at the top, so this WiFi command is
            // parsed into the BleCom GetLOTidRsp class.
            return SendData<BaseReq, GetLOTidRsp>(CMD_GET_LOT_ID, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取扫地机签名Hash
        /// </summary>
        public virtual bool ReadSweeperSignHash(out ReadSweeperSignHashRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            return SendData<BaseReq, ReadSweeperSignHashRsp>(CMD_READ_SWEEPER_SIGN_HASH, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取efuse uuid
        /// </summary>
        public virtual bool GetEfuseUuid(out GetEfuseUuidRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 40, int receiveRetryInterval = 50)
        {
            // Uses 40 receive retries at interval 50 instead of the usual 3 at 300.
            return SendData<BaseReq, GetEfuseUuidRsp>(CMD_GET_EFUSE_UUID, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 写配置信息
        /// </summary>
        public virtual bool SetConfigInfo(object req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int retryInterval = 300)
        {
            // Casting to dynamic defers overload and type-argument resolution to run time, so TReq
            // becomes the object's actual type rather than object. This lets the caller pass any
            // configuration shape, such as anonymous objects.
            return SendData(CMD_SET_CONFIG_INFO, (dynamic)req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 读配置信息
        /// </summary>
        public virtual bool GetConfigInfo(out ConfigInfoReqAndRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The reply type shares its name with the write request shape, so a value read here
            // can be edited and passed back to SetConfigInfo.
            return SendData<BaseReq, ConfigInfoReqAndRsp>(CMD_GET_CONFIG_INFO, null, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 模组复位命令
        /// </summary>
        public virtual bool ModuleReset(int sendRetryTimes = 1, int receiveRetryTimes = 3, int receiveRetryInterval = 300)
        {
            // The parsed reply is discarded; the caller learns only whether the exchange
            // succeeded.
            return SendData<BaseReq, BaseRsp>(CMD_MODULE_RESET, null, out BaseRsp rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 传输参数文件
        /// </summary>
        public virtual bool ParametricFileTransfer(byte[] req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 500, int retryInterval = 20)
        {
            // Sends one chunk of file bytes as is, not as JSON. The defaults (500 receive retries
            // at interval 20) poll far more often than other commands. DownloadFile should precede
            // the chunks and EndOrCheckFile should follow them.
            return SendData<byte[], BaseRsp>(CMD_PARAMETRIC_FILE_TRANSFER, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 下载配置文件参数
        /// </summary>
        public virtual bool DownloadFile(DownloadOrCheckFile req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            // Announces the coming file's length and CRC32 before any ParametricFileTransfer chunk
            // is sent.
            return SendData<DownloadOrCheckFile, BaseRsp>(CMD_DOWNLOAD_FILE, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 结束并校验文件
        /// </summary>
        public virtual bool EndOrCheckFile(DownloadOrCheckFile req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            // Sent after the last chunk, with the same length and CRC32 fields, so the module can
            // check what it received.
            return SendData<DownloadOrCheckFile, BaseRsp>(CMD_END_OR_CHECK_FILE, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 写国家码
        /// </summary>
        public virtual bool SetCountryCode(SetCountryCodeReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            return SendData<SetCountryCodeReq, BaseRsp>(CMD_SET_COUNTRY_CODE, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 读国家码
        /// </summary>
        public virtual bool GetCountryCode(out GetCountryCodeRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 50, int retryInterval = 50)
        {
            // No request body is sent; the country value comes back in GetCountryCodeRsp.
            return SendData<BaseReq, GetCountryCodeRsp>(CMD_GET_COUNTRY_CODE, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 写Homekit信息
        /// </summary>
        public virtual bool SetHomekitAtoken(SetHomekitAtokenReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 5, int retryInterval = 2000)
        {
            // Uses only 5 receive retries, but at interval 2000, the longest interval in this
            // class.
            return SendData<SetHomekitAtokenReq, BaseRsp>(CMD_SET_HOMEKIT_ATOKEN, req, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 读Homekit信息
        /// </summary>
        public virtual bool GetHomekitAtoken(out GetHomekitAtokenRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 5, int retryInterval = 2000)
        {
            return SendData<BaseReq, GetHomekitAtokenRsp>(CMD_GET_HOMEKIT_ATOKEN, null, out rsp, sendRetryTimes, receiveRetryTimes, retryInterval);
        }

        /// <summary>
        /// 通用配置单次写入
        /// </summary>
        public virtual bool GeneralConfigWriteOnce(GeneralConfigWriteOnceReq req, out GeneralConfigWriteOnceRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // All five 0x1C methods send the same command byte, so which operation runs depends
            // only on the request body. Each request object must therefore carry the matching
            // operation value.
            return SendData(CMD_UNIVERSAL_DATA, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 通用配置写入-开始
        /// </summary>
        public virtual bool GeneralConfigWritePartitionStart(GeneralConfigPartitionStartReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // Opens a partitioned write for a key and declares its total size.
            // GeneralConfigWritePartitionData calls and one GeneralConfigWritePartitionFinish must
            // follow.
            return SendData(CMD_UNIVERSAL_DATA, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 通用配置写入-包
        /// </summary>
        public virtual bool GeneralConfigWritePartitionData(GeneralConfigPartitionDataReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // Each packet carries its own offset, so the order of packets is up to the caller, as
            // long as the offsets cover the declared size.
            return SendData(CMD_UNIVERSAL_DATA, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 通用配置写入-完成
        /// </summary>
        public virtual bool GeneralConfigWritePartitionFinish(GeneralConfigPartitionFinishReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 10, int receiveRetryInterval = 300)
        {
            // Closes the partitioned write with a CRC32. The default of 10 receive retries is
            // twice the other partition steps, leaving room for the module's check.
            return SendData(CMD_UNIVERSAL_DATA, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 设置通用配置信息
        /// </summary>
        public virtual bool SetCurrencyConfigInfo(SetCurrencyConfigInfoReq req, out SetCurrencyConfigInfoRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 20, int receiveRetryInterval = 200)
        {
            // Shares command 0x1C with the GeneralConfig methods but uses its own request and
            // reply types and 20 retries at interval 200.
            return SendData(CMD_UNIVERSAL_DATA, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 读取通用配置信息
        /// </summary>
        public virtual bool GetCurrencyConfigInfo(GetCurrencyConfigInfoReq req, out GetCurrencyConfigInfoRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 20, int receiveRetryInterval = 200)
        {
            // The key to read goes in the request body, and the value comes back in
            // GetCurrencyConfigInfoRsp.
            return SendData(CMD_UNIVERSAL_DATA, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 产测通用写入
        /// </summary>
        public virtual bool ProductionGeneryWrite(ProductionGeneryWriteReq req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 200)
        {
            // This calls the base overload that takes a sub-command, so the frame carries 0xF0
            // followed by 00 1B before the JSON body.
            return SendData(CMD_EXTEND, SUB_PRODUCTION_GENERY_WRITE, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 产测通用读取
        /// </summary>
        public virtual bool ProductionGeneryRead(ProductionGeneryReadReq req, out ProductionGeneryReadRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 30, int receiveRetryInterval = 200)
        {
            // Same route as ProductionGeneryWrite but with sub-command 00 1C, returning the item
            // read back in ProductionGeneryReadRsp.
            return SendData(CMD_EXTEND, SUB_PRODUCTION_GENERY_READ, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 产测文件下载开始
        /// </summary>
        public virtual bool ProductDownloadFile(DownloadOrCheckNormalFile req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 40, int receiveRetryInterval = 50)
        {
            // Starts the 0xF0 20 xx file sequence: this announcement, then ProductProduct
            // ParametricFileTransfer chunks, then ProductEndOrCheckFile with the same length,
            // CRC32, type and name.
            return SendData(CMD_EXTEND, SUB_PRODUCT_DOWNLOAD_FILE, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 产测文件数据包
        /// </summary>
        public virtual bool ProductParametricFileTransfer(byte[] req, out byte[] rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 5, int receiveRetryInterval = 300)
        {
            // Both body and reply are raw bytes here. The reply is not parsed, so the caller must
            // decode the JSON {ret} from rsp itself.
            return SendData(CMD_EXTEND, SUB_PRODUCT_PARAMETRIC_FILE_TRANSFER, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 产测文件结束校验
        /// </summary>
        public virtual bool ProductEndOrCheckFile(DownloadOrCheckNormalFile req, out BaseRsp rsp
            , int sendRetryTimes = 1, int receiveRetryTimes = 40, int receiveRetryInterval = 50)
        {
            // Sends the same DownloadOrCheckNormalFile fields as the start command, under
            // sub-command 20 03.
            return SendData(CMD_EXTEND, SUB_PRODUCT_END_OR_CHECK_FILE, req, out rsp, sendRetryTimes, receiveRetryTimes, receiveRetryInterval);
        }

        /// <summary>
        /// 入参为对象的发送（接收间隔 300）
        /// </summary>
        public bool SendData<TReq, TRsp>(byte cmd, TReq req, out TRsp rsp, int sendRetryTimes, int receiveRetryTimes)
        {
            // A shorthand that fixes the receive interval at 300 and forwards to the six-argument
            // base overload with the other values unchanged.
            return SendData(cmd, req, out rsp, sendRetryTimes, receiveRetryTimes, 300);
        }

        /// <summary>
        /// 带子命令的发送（重试 1、3、300）
        /// </summary>
        public bool SendData<TReq, TRsp>(byte cmd, byte[] subCmd, TReq req, out TRsp rsp)
        {
            // A shorthand for sub-command sends that fixes send retries at 1 and receive retries
            // at 3, with interval 300.
            return SendData(cmd, subCmd, req, out rsp, 1, 3, 300);
        }
    }
}
