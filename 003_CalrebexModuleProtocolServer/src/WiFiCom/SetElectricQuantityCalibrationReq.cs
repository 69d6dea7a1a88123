/*
 * Holds a single byte array, Ref, with no JSON name attribute.
 */
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    public class SetElectricQuantityCalibrationReq
    {
        public byte[] Ref { get; set; }
    }
}
