using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IrisTransport;

// Each test class has its own pty pair; run them one at a time, so replies keep to the timeouts.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ModbusLib.Tests
{
    /// <summary>
    /// A socat pty pair with the device stand-in on one end; the library opens the other end.
    /// </summary>
    public sealed class DeviceLink : IDisposable
    {
        public const byte Addr = 1;
        public readonly string Port;
        public readonly DeviceStandIn.DeviceStandIn Device;
        private readonly Process socat;
        private readonly string dir;

        public DeviceLink()
        {
            dir = Path.Combine(Path.GetTempPath(), "repei-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Port = Path.Combine(dir, "A");
            string devicePort = Path.Combine(dir, "B");
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={devicePort}") { RedirectStandardError = true });
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(devicePort)); i++)
                Thread.Sleep(50);
            Device = new DeviceStandIn.DeviceStandIn(devicePort, Addr);
            Device.Registers[0x100] = 0xA000;
        }

        /// <summary>The library's transport to the device, as the program makes it.</summary>
        public ITransport Open()
        {
            ITransport transport = Modbus.ModbusClient.ModbusClient.GetTrasport(Port, 115200, 1, 0);
            transport.Connect();
            return transport;
        }

        public void Dispose()
        {
            Device.Dispose();
            if (!socat.HasExited)
                socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
