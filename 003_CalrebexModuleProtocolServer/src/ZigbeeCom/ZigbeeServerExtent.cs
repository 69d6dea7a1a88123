/*
 * Enumerations for ZigbeeCom: relay, light and motor actions, sensor kinds, key-value operation
 * codes and key-value slot numbers. Members without an explicit value are numbered from 0.
 */
namespace Calrebex.Module.ProtocolServer.ZigbeeCom
{


    public enum RelayActionType
    {
        /// <summary>
        /// AllOn is 0, AllOff 1 and Twinkle 2; LightActionType below numbers its members the same
        /// way.
        /// </summary>
        AllOn,
        AllOff,
        Twinkle
    }

    public enum LightActionType
    {
        AllOn,
        AllOff,
        Twinkle
    }

    public enum AnalogSensorType
    {
        TempHumi   // 温湿度
    }

    /// <summary>
    /// Same names and values as WiFiCom's OperationType but a separate type, so moving a value
    /// between the two needs a cast.
    /// </summary>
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
        /// <summary>
        /// Slots are numbered 0 to 9, and the trailing comments give each item's size in bytes.
        /// </summary>
        installcode = 0,    // 24 BYTES
        publicKeyMatter = 1,    // 91 BYTES
        matterDacCrt = 2,   // 605 BYTES 改20230511
        matterPaiCrt = 3,   // 616 BYTES 改20230511
        matterResource = 4,  // 1 BYTES 改20230511
        publicKeyMtls = 5,  // 277 BYTES 改20230921
        mtlsCrt = 6,  // 604 BYTES 改20230921
        registerCenterMf = 7, // 455 BYTES 改20230921
        rgbcwTest = 8,  // 5 BYTES 改20230921
        hsvbtTest = 9,  // 7 BYTES 改20230921
    }

    public enum OnOffSensorType
    {
        GateMagnetic = 0,  // 门磁
        Infrared = 1,  // 红外
        Photosensitive = 2, // 光敏
        Smoke = 3, // 有烟
        Gas = 4, // 燃气
        WaterImmersion = 5,  // 有水
        Shock = 6 // 震动
    }

    public enum ColorLightType
    {
        Red,
        Green,
        Blue,
        Cold,
        Warm
    }

    public enum MotorActionType
    {
        /// <summary>
        /// Positive is 0, Reversal 1, Stop 2 and Reciprocating 3.
        /// </summary>
        Positive,
        Reversal,
        Stop,
        Reciprocating
    }
}
