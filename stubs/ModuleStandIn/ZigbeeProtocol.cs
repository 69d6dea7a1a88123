// Stand-in: a Zigbee / PLC module's serial protocol (Header 55 AA, version 00, plain frames; ZigbeeComServer),
// answering every command ZigbeeComServer sends in the Zigbee and PLC authorization flows from DeviceState.
// PLC modules run the same flow (PlcAuth/PlcTokenAuth derive from ZigbeeAuthBase), so "plc" is the same protocol.
// The test-mode reply is the requested channel followed by Settings.Capability (flag bytes as ZigbeeComServer reads
// them: bit1 = no PID write, bit2 = SN/firmware key, bit3 = auth key, bit5 = country code V2); an empty Capability
// gives the one-byte reply.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrebex.Model;
using Calrebex.Util;

namespace Calrebex.Stubs
{
    public class ZigbeeProtocol : ModuleProtocol
    {
        public override string Name => "zigbee";

        public override IEnumerable<BasicFrame> Answer(BasicFrame frame, DeviceState state)
        {
            var req = Json(frame);
            byte[] data = frame.Data ?? new byte[0];
            switch (frame.CMD[0])
            {
                case 0x00: // 进入测试模式: 信道 + 能力字节
                    byte channel = data.Length > 0 ? data[0] : (byte)0;
                    yield return Reply(frame, new[] { channel }.Concat((state.Settings.Capability ?? "").ConvertHexStringToByte()).ToArray());
                    break;
                case 0x01: // 读 MAC
                    yield return ReplyJson(frame, new { mac = state.Mac });
                    break;
                case 0x03: // 写 PID
                    state.Store["PID"] = (string)req["PID"];
                    yield return ReplyJson(frame, new { ret = !string.IsNullOrEmpty(state.Store["PID"]) });
                    break;
                case 0x04: // 复位: 首字节 0 为成功
                    yield return Reply(frame, new byte[] { 0 });
                    break;
                case 0x05: // 读 PID
                    yield return ReplyJson(frame, new { PID = state.Store.TryGetValue("PID", out string pid) ? pid : null });
                    break;
                case 0x06: // 固件指纹
                    yield return ReplyJson(frame, new { ret = true, firmName = state.Settings.FirmName, firmVer = state.Settings.FirmVer });
                    break;
                case 0x22: // 写国家码 (功率表文本, 原样保存)
                    state.CountryCodeV2 = Encoding.UTF8.GetString(data);
                    yield return ReplyJson(frame, new { ret = data.Length > 0 });
                    break;
                case 0x23: // 读国家码: 写入的原样字节
                    yield return Reply(frame, state.CountryCodeV2 == null ? null : Encoding.UTF8.GetBytes(state.CountryCodeV2));
                    break;
                case 0x80: // 下发配置文件: 整个文件一帧, 回它的 CRC32
                    state.Files["config"] = new DeviceFile { Type = "config", Length = data.Length, Data = data, Checked = true };
                    state.Files["config"].Crc32 = DeviceState.Crc32(data).ToString("x8");
                    yield return ReplyJson(frame, new { ret = data.Length > 0, crc32 = state.Files["config"].Crc32 });
                    break;
                case 0x81: // 查询配置: 所存配置的 CRC32
                    bool has = state.Files.TryGetValue("config", out DeviceFile config);
                    yield return ReplyJson(frame, new { ret = has, crc32 = has ? config.Crc32 : null });
                    break;
                case 0x86: // 写 auzKey 和 uuid
                    state.Config["auzkey"] = req["auzKey"];
                    state.Config["uuid"] = req["uuid"];
                    yield return ReplyJson(frame, new { ret = !string.IsNullOrEmpty(state.AuthKey) });
                    break;
                case 0x87: // 读 auzKey 和 uuid (cu: 模组校验 uuid)
                    yield return ReplyJson(frame, new { ret = !string.IsNullOrEmpty(state.AuthKey), auzKey = state.AuthKey, uuid = state.Uuid, cu = true });
                    break;
                case 0xE0: // 写固件密钥
                    state.Store["firmwareKey"] = (string)req["key"];
                    yield return ReplyJson(frame, new { ret = !string.IsNullOrEmpty(state.Store["firmwareKey"]) });
                    break;
            }
        }
    }

    /// <summary>
    /// PLC 模组: 与 Zigbee 相同的协议
    /// </summary>
    public class PlcProtocol : ZigbeeProtocol
    {
        public override string Name => "plc";
    }
}
