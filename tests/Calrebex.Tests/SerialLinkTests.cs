using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.LinuxCom;
using WiFiCom = Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.Stubs;
using Xunit;

namespace Calrebex.Tests
{
    public class SerialLinkTests
    {
        [Fact]
        public void SerialConnectionExchangesFramesWithTheModule()
        {
            using (var link = new ModuleLink("wifi", new DeviceSettings { FirmVer = "2.3.4" }))
            {
                var server = new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = link.PortName, BaudRate = 9600 }).Build<LinuxComServer>();
                try
                {
                    server.Start();
                    // the reset lines a module is driven with
                    server.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Dtr, true);
                    Assert.True(server.SendData<BaseReq, WiFiCom.GetMasterFirmwareFingerRsp>(0x06, null, out var rsp, 1, 40, 50));
                    Assert.Equal("2.3.4", rsp.MasterFirmwareVer);
                }
                finally
                {
                    server.Stop();
                }
            }
        }
    }
}
