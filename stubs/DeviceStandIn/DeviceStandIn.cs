// Stands in for the relay-protection device (REPEI) for tests and for trying the library by hand.
// It is a plain Modbus RTU slave on a serial port, not a rebuild of the device: FC 03/04/06/16 on
// a bank of 65536 holding registers (FC 04 reads the same bank), and function 65 (0x41) serving
// files, journals, the oscillogram list, RS-485 parameters and device info from state that a
// test preloads.
// Nothing is computed from what is written. Frame layouts: shared/gaps/modbus.md §3.
// Multi-byte fields of function 65 are little-endian (offsets, sizes, counts), except the
// oscillogram count (0x15), which the client reads big-endian.

using System.Buffers.Binary;
using System.IO.Ports;
using System.Text;

namespace DeviceStandIn;

public class DeviceStandIn : IDisposable
{
    /// <summary>Holding registers 0..65535: FC 03 and FC 04 read, FC 06/16 store.</summary>
    public ushort[] Registers { get; } = new ushort[65536];

    /// <summary>Modbus address the device answers on; frames for other addresses get no reply.</summary>
    public byte Address { get; set; }

    /// <summary>Files by path (plain and "pack" calls alike serve the stored bytes as they are).</summary>
    public Dictionary<string, byte[]> Files { get; } = new();

    /// <summary>Size OPEN reports for a path instead of its length (e.g. a pack file's unpacked size).</summary>
    public Dictionary<string, uint> ReportedFileSizes { get; } = new();

    /// <summary>Creation time OPEN reports for a path (u64 LE Unix ms); 0 when not set.</summary>
    public Dictionary<string, ulong> FileTimes { get; } = new();

    /// <summary>Journal information (0x17) by journal type: raw 32-byte struct.</summary>
    public Dictionary<byte, byte[]> JournalInfo { get; } = new();

    /// <summary>Journal records (0x19) by journal selector: raw bytes of each record.</summary>
    public Dictionary<byte, List<byte[]>> JournalRecords { get; } = new();

    /// <summary>Oscillogram list (0x15 count, 0x16 records): raw record bytes (19 B each for Repey).</summary>
    public List<byte[]> Oscillograms { get; } = new();

    /// <summary>Reply to 0xFA; 0xFB stores its request data here and echoes it.</summary>
    public byte[] Rs485Params { get; set; } = Array.Empty<byte>();

    /// <summary>Reply to 0xFE.</summary>
    public byte[] DeviceInfo { get; set; } = Array.Empty<byte>();

    /// <summary>When set, the next reply goes out with a wrong CRC; then the flag clears.</summary>
    public bool CorruptNextCrc
    {
        get => corruptNextCrc;
        set => corruptNextCrc = value;
    }

    /// <summary>Data bytes per pack read reply (0x2C); above 245 the reply goes out as a long reply.</summary>
    public int PackBlock { get; set; } = 241;

    private const int ChunkFirst = 244;   // data bytes in the first frame of a long reply

    private readonly SerialPort port;
    private readonly Thread worker;
    private readonly Dictionary<byte, string> openFiles = new();
    private byte nextFileId = 1;
    private byte[]? longReply;            // data of the last long reply, read on with 0xF1
    private volatile bool corruptNextCrc;
    private volatile bool stopping;

    public DeviceStandIn(string portName, byte address)
    {
        Address = address;
        port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One) { ReadTimeout = 50 };
        port.Open();
        worker = new Thread(Run) { IsBackground = true, Name = "DeviceStandIn" };
        worker.Start();
    }

    public void Dispose()
    {
        if (stopping)
            return;
        stopping = true;
        worker.Join(2000);
        port.Close();
    }

    /// <summary>CRC-16/Modbus (init 0xFFFF, poly 0xA001); goes on the wire low byte first.</summary>
    public static ushort Crc16(byte[] data, int count)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < count; i++)
        {
            crc ^= data[i];
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
        }
        return crc;
    }

    // Receive loop: bytes are gathered until a whole request is there; a pause of 100 ms drops an
    // unfinished one.
    private void Run()
    {
        var buffer = new List<byte>();
        var chunk = new byte[512];
        long lastByteAt = 0;
        while (!stopping)
        {
            int n;
            try
            {
                n = port.Read(chunk, 0, chunk.Length);
            }
            catch (TimeoutException)
            {
                n = 0;
            }
            catch (Exception)
            {
                // Port gone (e.g. socat stopped): wait until disposed.
                Thread.Sleep(50);
                continue;
            }

            if (n == 0)
            {
                if (buffer.Count > 0 && Environment.TickCount64 - lastByteAt > 100)
                    buffer.Clear();
                continue;
            }
            lastByteAt = Environment.TickCount64;
            buffer.AddRange(chunk.Take(n));
            TakeFrames(buffer);
        }
    }

    private void TakeFrames(List<byte> buffer)
    {
        while (buffer.Count >= 2)
        {
            int length = RequestLength(buffer);
            if (length == 0 || buffer.Count < length)
                return;                       // wait for more bytes
            if (length > 0)
            {
                byte[] frame = buffer.GetRange(0, length).ToArray();
                if (Crc16(frame, length - 2) == (frame[length - 2] | frame[length - 1] << 8))
                {
                    buffer.RemoveRange(0, length);
                    if (frame[0] == Address)
                        Send(Answer(frame));
                    continue;
                }
            }
            buffer.RemoveAt(0);               // not a request we know or bad CRC: resync
        }
    }

    // Whole request length from the function code: 0 = not known yet, -1 = unknown function.
    private static int RequestLength(List<byte> b) => b[1] switch
    {
        0x03 or 0x04 or 0x06 => 8,
        0x10 => b.Count < 7 ? 0 : 9 + b[6],
        0x41 => b.Count < 5 ? 0 : 7 + b[4],
        _ => -1,
    };

    private byte[] Answer(byte[] f)
    {
        int reg = f[2] << 8 | f[3];
        int count = f[4] << 8 | f[5];
        switch (f[1])
        {
            case 0x03:
            case 0x04:
                if (count < 1 || count > 125 || reg + count > Registers.Length)
                    return Error(f, 0x02);
                var reply = new byte[3 + 2 * count];
                reply[0] = f[0];
                reply[1] = f[1];
                reply[2] = (byte)(2 * count);
                for (int i = 0; i < count; i++)
                {
                    reply[3 + 2 * i] = (byte)(Registers[reg + i] >> 8);
                    reply[4 + 2 * i] = (byte)Registers[reg + i];
                }
                return reply;
            case 0x06:
                Registers[reg] = (ushort)count;
                return f[..6];
            case 0x10:
                if (count < 1 || f[6] != 2 * count || reg + count > Registers.Length)
                    return Error(f, 0x03);
                for (int i = 0; i < count; i++)
                    Registers[reg + i] = (ushort)(f[7 + 2 * i] << 8 | f[8 + 2 * i]);
                return f[..6];
            default:
                return Function65(f);
        }
    }

    // Function 65: request `a 41 sub 00 len data crc`, reply `a 41 sub lenH lenL status data crc`.
    private byte[] Function65(byte[] f)
    {
        byte sub = f[2];
        byte[] d = f[5..(5 + f[4])];
        byte[]? data;
        try
        {
            data = Subfunction(sub, d);
        }
        catch (NotSupportedException)
        {
            return Error(f, 0x01);
        }
        catch (Exception)
        {
            data = null;                      // short request, unknown file id, ...
        }
        if (data == null)
            return Error(f, 0x02);

        byte[] payload;
        if (data.Length > 254)
        {
            // Long reply: [status|80][u32 total][first 244 bytes], the rest is read with 0xF1.
            longReply = data;
            payload = new byte[5 + ChunkFirst];
            payload[0] = 0x80;
            BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(1), (uint)data.Length);
            Array.Copy(data, 0, payload, 5, ChunkFirst);
        }
        else
        {
            payload = new byte[1 + data.Length];  // status 0 = OK
            data.CopyTo(payload, 1);
        }
        var reply = new byte[5 + payload.Length];
        reply[0] = f[0];
        reply[1] = 0x41;
        reply[2] = sub;
        reply[3] = (byte)(payload.Length >> 8);
        reply[4] = (byte)payload.Length;
        payload.CopyTo(reply, 5);
        return reply;
    }

    private byte[]? Subfunction(byte sub, byte[] d)
    {
        switch (sub)
        {
            case 0x03:                        // UPDATE_FIRMWARE
            case 0x24:                        // APPLY_PROJECT
                return Array.Empty<byte>();
            case 0x15:                        // number of oscillograms, u16 big-endian
                return new[] { (byte)(Oscillograms.Count >> 8), (byte)Oscillograms.Count };
            case 0x16:                        // [u16 first][u16 count] -> records
                return Oscillograms.Skip(U16(d, 0)).Take(U16(d, 2)).SelectMany(r => r).ToArray();
            case 0x17:                        // [u8 journal] -> 32-byte info
                return JournalInfo.GetValueOrDefault(d[0]);
            case 0x19:                        // [u8 journal][u32 first][u32 count] -> [u32 first][u32 n][records]
                return ReadJournal(d[0], U32(d, 1), U32(d, 5));
            case 0x1F:                        // [mode][path][00]
                return OpenFile(d[0], d, 1);
            case 0x2A:                        // [mode][pack][path][00]
                return OpenFile(d[0], d, 2);
            case 0x20:
            case 0x2B:                        // [id][u32 offset][data]
                return WriteFile(d[0], U32(d, 1), d[5..]);
            case 0x21:                        // [id][u32 offset][len] -> [id][u32 offset][data]
                return ReadFile(d[0], U32(d, 1), d[5], false);
            case 0x2C:                        // [id][u32 offset] -> [id][u32 offset][u32 end][data]
                return ReadFile(d[0], U32(d, 1), PackBlock, true);
            case 0x22:
            case 0x2D:                        // [id]
                return openFiles.Remove(d[0]) ? Array.Empty<byte>() : null;
            case 0xF1:                        // [u32 offset][n] -> [u32 offset][data]; no data = done
                return ReadLongReply(d);
            case 0xFA:
                return Rs485Params;
            case 0xFB:
                Rs485Params = d;
                return Rs485Params;
            case 0xFE:
                return DeviceInfo;
            default:
                throw new NotSupportedException();
        }
    }

    private byte[] ReadJournal(byte journal, uint first, uint count)
    {
        var records = JournalRecords.GetValueOrDefault(journal) ?? new List<byte[]>();
        var taken = records.Skip((int)Math.Min(first, int.MaxValue)).Take((int)Math.Min(count, int.MaxValue)).ToList();
        var reply = new byte[8 + taken.Sum(r => r.Length)];
        BinaryPrimitives.WriteUInt32LittleEndian(reply, first);
        BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(4), (uint)taken.Count);
        int at = 8;
        foreach (var record in taken)
        {
            record.CopyTo(reply, at);
            at += record.Length;
        }
        return reply;
    }

    // Modes 0 and 1 open for writing (the file starts empty); others open an existing file.
    private byte[]? OpenFile(byte mode, byte[] d, int pathAt)
    {
        int end = Array.IndexOf(d, (byte)0, pathAt);
        string path = Encoding.ASCII.GetString(d, pathAt, (end < 0 ? d.Length : end) - pathAt);
        if (mode is 0 or 1)
            Files[path] = Array.Empty<byte>();
        else if (!Files.ContainsKey(path))
            return null;

        byte id = nextFileId;
        nextFileId = (byte)(nextFileId == 255 ? 1 : nextFileId + 1);
        openFiles[id] = path;
        uint size = ReportedFileSizes.TryGetValue(path, out uint s) ? s : (uint)Files[path].Length;

        var reply = new byte[13];             // [id][u32 size][u64 time]
        reply[0] = id;
        BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(1), size);
        BinaryPrimitives.WriteUInt64LittleEndian(reply.AsSpan(5), FileTimes.GetValueOrDefault(path));
        return reply;
    }

    private byte[] WriteFile(byte id, uint offset, byte[] data)
    {
        string path = openFiles[id];
        byte[] file = Files.GetValueOrDefault(path) ?? Array.Empty<byte>();
        if (offset + data.Length > file.Length)
            Array.Resize(ref file, (int)offset + data.Length);
        data.CopyTo(file, (int)offset);
        Files[path] = file;
        return Array.Empty<byte>();
    }

    // Pack replies carry the end position after the data; exactly 9 bytes = end of file.
    private byte[] ReadFile(byte id, uint offset, int length, bool pack)
    {
        byte[] file = Files.GetValueOrDefault(openFiles[id]) ?? Array.Empty<byte>();
        int n = (int)Math.Clamp(file.Length - (long)offset, 0, length);
        int head = pack ? 9 : 5;
        var reply = new byte[head + n];
        reply[0] = id;
        BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(1), offset);
        if (pack)
            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(5), offset + (uint)n);
        if (n > 0)
            Array.Copy(file, offset, reply, head, n);
        return reply;
    }

    private byte[]? ReadLongReply(byte[] d)
    {
        if (d.Length == 0)
        {
            longReply = null;
            return Array.Empty<byte>();
        }
        if (longReply == null)
            return null;
        uint offset = U32(d, 0);
        int n = (int)Math.Clamp(longReply.Length - (long)offset, 0, Math.Min((int)d[4], 250));
        var reply = new byte[4 + n];
        BinaryPrimitives.WriteUInt32LittleEndian(reply, offset);
        if (n > 0)
            Array.Copy(longReply, offset, reply, 4, n);
        return reply;
    }

    private static byte[] Error(byte[] f, byte code) => new[] { f[0], (byte)(f[1] | 0x80), code };

    private static ushort U16(byte[] d, int at) => BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at));

    private static uint U32(byte[] d, int at) => BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(at));

    // One complete frame, one Write.
    private void Send(byte[] body)
    {
        var frame = new byte[body.Length + 2];
        body.CopyTo(frame, 0);
        ushort crc = Crc16(body, body.Length);
        if (corruptNextCrc)
        {
            crc ^= 0xFFFF;
            corruptNextCrc = false;
        }
        frame[^2] = (byte)crc;
        frame[^1] = (byte)(crc >> 8);
        port.Write(frame, 0, frame.Length);
    }
}
