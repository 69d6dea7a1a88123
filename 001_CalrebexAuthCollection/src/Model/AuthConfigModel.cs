/*
 * Bundles per-radio authorization settings. Each config holds enter-test retry counts plus two
 * flags that default to true. Bluetooth keeps the EnterTestConfig defaults, while WiFi, Zigbee and
 * Linux replace them with their own values. WifiConfig and LinuxConfig add nothing to BaseConfig.
 */
namespace Calrebex.AuthCollection.Model
{
    public class AuthConfigModel
    {
        public BaseConfig Bluetooth = new BaseConfig();

        /// <summary>
        /// WiFi uses fewer sends than the default but waits for 10 receives instead of 4.
        /// </summary>
        public WifiConfig WifiConfig = new WifiConfig() { EnterTestConfig = new EnterTestConfig() { sendRetryTimes = 120, receiveRetryTimes = 10, receiveRetryInterval = 10 } };

        public BaseConfig ZigbeeConfig = new BaseConfig() { EnterTestConfig = new EnterTestConfig() { sendRetryTimes = 160, receiveRetryTimes = 4, receiveRetryInterval = 30 } };

        /// <summary>
        /// Linux has the largest budget: 300 sends, 4 receives and an interval of 30.
        /// </summary>
        public LinuxConfig LinuxConfig = new LinuxConfig() { EnterTestConfig = new EnterTestConfig() { sendRetryTimes = 300, receiveRetryTimes = 4, receiveRetryInterval = 30 } };
    }

    public class BaseConfig
    {
        public EnterTestConfig EnterTestConfig = new EnterTestConfig();

        public bool getFirmwareFinger = true;

        public bool useHardwareReset = true;
    }

    public class EnterTestConfig
    {
        /// <summary>
        /// These are the defaults for any config built without an initializer, such as Bluetooth.
        /// </summary>
        public int sendRetryTimes = 150;

        public int receiveRetryTimes = 4;

        public int receiveRetryInterval = 10;
    }

    public class WifiConfig : BaseConfig
    {
    }

    public class LinuxConfig : BaseConfig
    {
    }
}
