using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Calrebex.Stubs;

namespace Calrebex.Tests
{
    /// <summary>
    /// A serial link to the module stand-in: a socat pty pair in a temporary directory, with the stand-in on one
    /// end and <see cref="PortName"/> (a link named <c>linkName</c>) for the program. The program's SerialPort can
    /// open a pty only with the LD_PRELOAD library of stubs/ptyshim, which the test run sets (see the test project).
    /// With no protocol nothing answers on the module end (a silent module). Dispose stops socat and the stand-in and
    /// removes the directory. <see cref="OverTcp"/> gives a TCP stand-in.
    /// </summary>
    public sealed class ModuleLink : IDisposable
    {
        private readonly Process socat;

        public ModuleLink(string protocol = "wifi", DeviceSettings settings = null, string linkName = "COM5")
        {
            Directory = Path.Combine(Path.GetTempPath(), "modulelink-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            PortName = Path.Combine(Directory, linkName);
            string moduleEnd = PortName + ".module";
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link=\"{PortName}\" pty,raw,echo=0,link=\"{moduleEnd}\"")
            { UseShellExecute = false, RedirectStandardError = true });
            for (int i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(moduleEnd)); i++) Thread.Sleep(50);
            if (!File.Exists(moduleEnd))
            {
                Dispose();
                throw new InvalidOperationException("socat did not create the pty pair: " + socat.StandardError.ReadToEnd());
            }
            if (protocol == null) return;
            StandIn = new ModuleStandIn(ModuleProtocol.Create(protocol), DeviceState.FromSettings(settings));
            StandIn.StartSerial(moduleEnd);
        }

        private ModuleLink(ModuleStandIn standIn, int port)
        {
            StandIn = standIn;
            Port = port;
        }

        /// <summary>
        /// The stand-in listening on 127.0.0.1:<see cref="Port"/> instead (modules reached over TCP).
        /// </summary>
        public static ModuleLink OverTcp(string protocol, DeviceSettings settings = null)
        {
            var standIn = new ModuleStandIn(ModuleProtocol.Create(protocol), DeviceState.FromSettings(settings));
            return new ModuleLink(standIn, standIn.StartTcp(0));
        }

        /// <summary>The TCP port of <see cref="OverTcp"/>.</summary>
        public int Port { get; }
        /// <summary>The port name to give the program (the path of its end of the link).</summary>
        public string PortName { get; }
        public string Directory { get; }
        public ModuleStandIn StandIn { get; }
        /// <summary>What the stand-in holds: what the program wrote and the settings it answers from.</summary>
        public DeviceState State => StandIn.State;

        public void Dispose()
        {
            // socat first: its end going away ends the stand-in's read.
            if (socat != null)
            {
                try
                {
                    if (!socat.HasExited) socat.Kill();
                    socat.WaitForExit(5000);
                }
                catch (InvalidOperationException) { }
                socat.Dispose();
            }
            StandIn?.Stop();
            if (Directory != null)
                try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
