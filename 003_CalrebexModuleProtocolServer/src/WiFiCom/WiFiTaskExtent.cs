/*
 * Enumerations for WiFiCom: PSMMode states, OperationType codes for single and partitioned writes
 * and reads, and KV_KEY slot numbers.
 */
using Calrebex.Util;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    public enum PSMMode
    {
        sleep,
        normal
    }

    public enum OperationType
    {
        WRITE_ONCE = 0,
        PARTITION_START = 1,
        PARTITION_DATA = 2,
        PARTITION_FINISH = 3,
        READ_ONCE = 4,
        READ_CRC32 = 5
    }

    public enum KV_KEY
    {
        deviceCertificate = 0, // 459bytes
        privateKey = 1, // 319bytes
        SPInfo = 2, // 64bytes
    }

}
