// Stand-in: the module (device) as a console program, for the demo and for hand runs (see stubs/module-link.sh).
//   mono ModuleStandIn.exe --protocol wifi [--settings settings.json] [--state state.json] (--serial PATH | --tcp PORT) [--log]
// --serial: answers on the pty end PATH and ends when the other end (socat) goes away.
// --tcp: listens on 127.0.0.1:PORT (0 = any free port, printed) until killed.
// --state: what the program wrote is kept in this file and taken up again by the next run.
using System;
using System.Collections.Generic;
using System.IO;

namespace Calrebex.Stubs
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var opts = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--")) return Usage();
                bool flag = i + 1 >= args.Length || args[i + 1].StartsWith("--");
                opts[args[i].Substring(2)] = flag ? "" : args[++i];
            }
            if (!opts.ContainsKey("serial") && !opts.ContainsKey("tcp")) return Usage();

            opts.TryGetValue("settings", out string settings);
            opts.TryGetValue("state", out string statePath);
            if (settings == null && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json")))
                settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
            var protocol = ModuleProtocol.Create(opts.TryGetValue("protocol", out string name) ? name : "wifi");
            var standIn = new ModuleStandIn(protocol, DeviceState.Load(settings, statePath), statePath);
            if (opts.ContainsKey("log")) standIn.Log = Console.Out;

            if (opts.TryGetValue("serial", out string path))
            {
                standIn.StartSerial(path);
                Console.WriteLine($"module stand-in ({protocol.Name}) on {path}");
            }
            else
            {
                int port = standIn.StartTcp(int.Parse(opts["tcp"]));
                Console.WriteLine($"module stand-in ({protocol.Name}) on 127.0.0.1:{port}");
            }
            standIn.Wait();
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: ModuleStandIn.exe --protocol NAME [--settings FILE] [--state FILE] (--serial PATH | --tcp PORT) [--log]");
            return 2;
        }
    }
}
