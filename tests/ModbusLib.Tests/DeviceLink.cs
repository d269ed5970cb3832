using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IrisTransport;
using Modbus.MemoryMap;
using Client = Modbus.ModbusClient.ModbusClient;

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

        /// <summary>
        /// Connects as the program does (a new client on <see cref="Port"/>), hands the client to
        /// the job and frees the port after.
        /// </summary>
        public T WithClient<T>(Func<Client, T> job)
        {
            var client = new Client();
            client.SetHandlePort(Port, Addr, 115200, 1, 0);
            try
            {
                return job(client);
            }
            finally
            {
                client.GetMemMap().modbusTransport.ResetSerial();
            }
        }

        /// <summary>Connects as the program does and hands the current map to the job.</summary>
        public void Job(Action<MMBaseDevice> job) => WithClient(client =>
        {
            job(client.GetMemMap());
            return true;
        });

        /// <summary>32-bit value in two registers, low word first.</summary>
        public void PutDword(int at, uint v)
        {
            Device.Registers[at] = (ushort)v;
            Device.Registers[at + 1] = (ushort)(v >> 16);
        }

        /// <summary>Floats in two registers each, low word first.</summary>
        public void PutFloats(int at, params float[] values)
        {
            foreach (float v in values)
            {
                PutDword(at, BitConverter.SingleToUInt32Bits(v));
                at += 2;
            }
        }

        /// <summary>Raw bytes laid into registers, each register high byte first.</summary>
        public void PutBytes(int at, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 2)
                Device.Registers[at + i / 2] = (ushort)(bytes[i] << 8 | (i + 1 < bytes.Length ? bytes[i + 1] : 0));
        }

        /// <summary>Text: UTF-8, 2 bytes a register, first byte high, NUL-padded (or cut) to n registers.</summary>
        public void PutText(int at, int n, string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            var padded = new byte[2 * n];
            Array.Copy(bytes, padded, Math.Min(bytes.Length, padded.Length));
            PutBytes(at, padded);
        }

        /// <summary>64-bit seconds in four registers, high word first.</summary>
        public void PutSeconds(int at, ulong s)
        {
            for (int i = 0; i < 4; i++)
                Device.Registers[at + i] = (ushort)(s >> (48 - 16 * i));
        }

        /// <summary>A date as Unix seconds (of its local or UTC time), four registers, high word first.</summary>
        public void PutSeconds(int at, DateTime date) => PutSeconds(at, (ulong)new DateTimeOffset(date).ToUnixTimeSeconds());

        /// <summary>The indexes of the set flags.</summary>
        public static int[] On(bool[] bits) => Enumerable.Range(0, bits.Length).Where(i => bits[i]).ToArray();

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
