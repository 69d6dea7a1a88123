// Stand-in: a Bluetooth pass-through dongle (Header 66 AA, CMD F0, ProtocolType 03, SubCMD FF 0A) with a
// finished BLE product behind it, as BluetoothPassthroughComServer drives them. The dongle takes
// {devid, data_len, payload} from the frame, lets the product answer the BLE frame hex-encoded in payload from
// DeviceState (BleProtocol's answers, plus the product's MAC read) and wraps the reply the same way, with the same
// devid and sub-command.
using System.Collections.Generic;
using System.Linq;
using Calrebex.Model;
using Calrebex.Util;

namespace Calrebex.Stubs
{
    public class BlePassthroughProtocol : BleProtocol
    {
        public override string Name => "ble-passthrough";

        public override IEnumerable<BasicFrame> Answer(BasicFrame frame, DeviceState state)
        {
            var ex = frame.CMD[0] == 0xF0 ? AsEx(frame) : null;
            string sub = ex?.SubCMD.ConvertByteToHexString();
            if (ex == null || ex.ProtocolType[0] != 0x03 || sub != "ff0a") yield break;

            // 透传请求 {devid, data_len, payload}: data_len 与 payload 不符, 或 payload 不是一帧完整的蓝牙帧时不转发
            var req = Json(ex);
            string devid = (string)req["devid"], payload = (string)req["payload"] ?? "";
            if ((long?)req["data_len"] != payload.Length || payload.Length % 2 != 0) yield break;
            var bytes = payload.ConvertHexStringToByte();
            if (CommunicationHelper.ExtractFrame(bytes, new BasicFrame { Header = Header }, out BasicFrame inner, out _) != ExtractResult.Runout) yield break;

            var answer = AnswerFrame(inner, state);
            if (answer == null) yield break;
            string hex = answer.ConvertFrameToBytes().ToArray().ConvertByteToHexString();
            yield return ReplyJson(ex, new { devid, data_len = hex.Length, payload = hex });
        }

        /// <summary>
        /// 透传后面的蓝牙成品答复一帧: 读自己的 MAC (0x13, 没有 MAC 时 ret 为 false), 其余同蓝牙模组
        /// </summary>
        public override BasicFrame AnswerFrame(BasicFrame frame, DeviceState state)
        {
            if (frame.CMD[0] == 0x13)
                return ReplyJson(frame, new { ret = !string.IsNullOrEmpty(state.Mac), mac = state.Mac });
            return base.AnswerFrame(frame, state);
        }
    }
}
