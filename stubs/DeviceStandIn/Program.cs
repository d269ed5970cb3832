// dotnet run --project stubs/DeviceStandIn -- <serial port> [address]
// Answers as the relay device on the port until Enter or Ctrl+C.

namespace DeviceStandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: DeviceStandIn <serial port> [address, default 1]");
            return 1;
        }
        byte address = args.Length > 1 ? byte.Parse(args[1]) : (byte)1;

        using var device = new DeviceStandIn(args[0], address);
        device.Registers[0x100] = 0xA000;    // device id, so the library identifies it
        Console.WriteLine($"Device stand-in on {args[0]}, address {address}. Enter or Ctrl+C stops it.");

        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        // With no console input (EOF) only Ctrl+C stops it.
        new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
        stop.Wait();
        return 0;
    }
}
