/*
 * Five byte settings, each limited to 0–255 by its type. None has a JSON name attribute.
 */
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    public class TestColorMixingLampReq
    {
        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public byte Brightness { get; set; }

        public byte ColorTemperature { get; set; }
    }
}
