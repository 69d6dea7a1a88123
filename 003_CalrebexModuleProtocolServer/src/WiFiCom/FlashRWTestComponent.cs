using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    #region 写入一次

    /// <summary>
    /// 写入一次的请求
    /// </summary>
    public class GeneralConfigWriteOnceReq
    {
        /// <summary>
        /// key
        /// </summary>
        public string key;
        /// <summary>
        /// 类型 默认0
        /// </summary>
        public int type = 0;
        /// <summary>
        /// 编码方式
        /// </summary>
        public string encode = "";
        /// <summary>
        /// 写入的值
        /// </summary>
        public string value;
    }

    /// <summary>
    /// 写入一次的响应
    /// </summary>
    public class GeneralConfigWriteOnceRsp
    {
        /// <summary>
        /// 写入是否成功
        /// </summary>
        public bool ret;
        /// <summary>
        /// 返回的类型
        /// </summary>
        public int type;
        /// <summary>
        /// key
        /// </summary>
        public string key;
        /// <summary>
        ///写入的值
        /// </summary>
        public string value;
    }
    #endregion

    #region 读取一次

    /// <summary>
    /// 通过CRC32值校验flash存储是否正确的请求
    /// </summary>
    public class GeneralConfigReadCRC32Req
    {
        /// <summary>
        /// 写入的key
        /// </summary>
        public string key;
        /// <summary>
        /// 类型 默认5，通过CRC32值校验flash存储是否正确
        /// </summary>
        public int type = 5;
    }
    /// <summary>
    /// 通过CRC32值校验flash存储是否正确的响应
    /// </summary>
    public class GeneralConfigReadCRC32Rsp
    {
        /// <summary>
        /// 执行是否成功
        /// </summary>
        public bool ret;
        /// <summary>
        /// 通过CRC32值校验flash存储的key
        /// </summary>
        public string key;
        /// <summary>
        /// 通过CRC32值校验返回的CRC32
        /// </summary>
        public int crc32;
    }

    /// <summary>
    /// 读一次的请求
    /// </summary>
    public class GeneralConfigReadOnceReq
    {
        /// <summary>
        /// 写入的key
        /// </summary>
        public string key;
        /// <summary>
        /// 类型 默认4
        /// </summary>
        public int type = 4;
    }
    /// <summary>
    /// 读取一次的响应
    /// </summary>
    public class GeneralConfigReadOnceRsp
    {
        /// <summary>
        /// 是否执行成功
        /// </summary>
        public bool ret;
        /// <summary>
        /// 返回的key
        /// </summary>
        public string key;
        /// <summary>
        /// 返回的值
        /// </summary>
        public string value;
    }
    #endregion

    #region 分块存储
    /// <summary>
    /// 分块存储的开始请求
    /// </summary>
    public class GeneralConfigPartitionStartReq
    {
        /// <summary>
        /// 写入的key
        /// </summary>
        public string key;
        /// <summary>
        /// 类型 默认1
        /// </summary>
        public int type = 1;
        /// <summary>
        /// key对应的val长度
        /// </summary>
        public int size;

    }

    /// <summary>
    /// 分块存储的写入值请求
    /// </summary>
    public class GeneralConfigPartitionDataReq
    {
        /// <summary>
        /// 写入的key
        /// </summary>
        public string key;
        /// <summary>
        /// 类型 默认2
        /// </summary>
        public int type = 2;
        /// <summary>
        /// 写入的值
        /// </summary>
        public string value;
        /// <summary>
        /// 写入的偏移地址
        /// </summary>
        public int offset;
    }

    /// <summary>
    /// 分块存储的结束请求
    /// </summary>
    public class GeneralConfigPartitionFinishReq
    {
        /// <summary>
        /// 写入的key
        /// </summary>
        public string key;
        /// <summary>
        /// 类型 默认3
        /// </summary>
        public int type = 3;
        /// <summary>
        /// 写入数据的crc32 校验值
        /// </summary>
        public int crc32;
    }
    #endregion
}
