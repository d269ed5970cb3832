using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using Xunit;

namespace ModbusLib.Tests
{
    /// <summary>
    /// Issue 7: journals, oscillograms and files, read the way the program's view models read them.
    /// </summary>
    public class JournalTests : IClassFixture<DeviceLink>
    {
        private const long T0 = 1767225600000; // 2026-01-01 00:00:00 UTC, ms
        private readonly DeviceLink link;

        public JournalTests(DeviceLink link)
        {
            // The fixture is shared by the whole class, so the address and register 0x100 are
            // restored before each test.
            this.link = link;
            link.Device.Address = DeviceLink.Addr;
            link.Device.Registers[0x100] = 0xA000;
        }

        [Fact]
        public void SignalJournal_ReadsEachRecord_AndTheNewEventCount()
        {
            // Journal 1 holds 234-byte records, with room for 1000 and two present.
            link.Device.JournalInfo[1] = Info(234, 1000, 2);
            // Signal 17 is bit 1 of bitmap byte 2, and 239 is the last bit of the 30-byte bitmap
            // (30·8 = 240 bits).
            link.Device.JournalRecords[1] = new List<byte[]> { SignalRecord(41, T0, 220f, 3, 17), SignalRecord(42, T0 + 60000, 230f, 239) };
            // Register 0x119 holds the count of new signal events, so with 1 only record 0 is
            // marked new below.
            link.Device.Registers[0x119] = 1;
            link.Job(map =>
            {
                // As SignalsList_ModelView.UpdateData: info, new-event count, then record i alone.
                uint count = map.GetJournalInformation(1).RecordCount;
                ushort fresh = map.GetCountActualEventsJSignalization();
                var recs = Enumerable.Range(0, (int)count)
                    .Select(i => new RecordJournalSignalization(map.GetRecordsJournalSignalization(i, 1)) { IsNewEvent = i < fresh }).ToList();

                Assert.Equal(2, recs.Count);
                Assert.Equal(new ulong[] { 41, 42 }, recs.Select(r => r.RecordNumber));
                Assert.Equal(new[] { true, false }, recs.Select(r => r.IsNewEvent));
                Assert.Equal(Local(T0 + 60000), recs[1].TimeStamp);
                Assert.Equal(new[] { 3, 17 }, recs[0].ListSignalIds.Select(s => s.SignalId));
                Assert.Equal(new[] { 239 }, recs[1].ListSignalIds.Select(s => s.SignalId));
                // For v = 220 the seven floats run 220 to 226, so Uab, Iab and TPomesh are the
                // first, second and seventh.
                Assert.Equal(new[] { 220f, 221f, 226f }, new[] { recs[0].Uab, recs[0].Iab, recs[0].TPomesh });
                // For v = 230 the voltages run 240 to 259, and the temperatures add ten more,
                // ending at 230 + 10 + 39 + 10 = 289.
                Assert.Equal(new[] { 240f, 259f, 289f }, new[] { recs[1].UaAkk[0], recs[1].UaAkk[19], recs[1].TaAkk[19] });
            });
        }

        [Fact]
        public void SystemJournal_TextAndAccessIds_AndSelfDiagnostics()
        {
            link.Device.JournalInfo[2] = Info(64, 500, 2);
            link.Device.JournalRecords[2] = new List<byte[]> { SystemRecord(7, T0, "Вход в систему", 1, 2, 3), SystemRecord(8, T0 + 1000, "Смена уставок", 0, 3, 1) };
            link.Device.Registers[2310] = 0x0001;  // base unit flags: 0 (first group)
            link.Device.Registers[2311] = 0x0008;  // 15 + 3
            link.Device.Registers[2314] = 0x0002;  // 51 + 1
            var sensor = new byte[24];              // sensor 2: serial and diagnostic word
            BinaryPrimitives.WriteUInt32LittleEndian(sensor, 123456);
            BinaryPrimitives.WriteUInt16LittleEndian(sensor.AsSpan(18), 0x0005);
            // Each sensor takes 24 bytes (12 registers), so sensor 2 begins at register 5376 +
            // 2·12 = 5400. PutBytes keeps the array order by putting each even byte in a
            // register's high half.
            link.PutBytes(5376 + 2 * 12, sensor);
            link.Job(map =>
            {
                uint count = map.GetJournalInformation(2).RecordCount;
                var recs = Enumerable.Range(0, (int)count).Select(i => new RecordJournalSystem(map.GetRecordsJournalSystem(i, 1))).ToList();
                Assert.Equal(new[] { "Вход в систему", "Смена уставок" }, recs.Select(r => r.TextMessage));
                Assert.Equal(new ulong[] { 7, 8 }, recs.Select(r => r.RecorderNumber));
                Assert.Equal(Local(T0 + 1000), recs[1].TimeStamp);
                Assert.Equal(new byte[] { 1, 2, 3 }, new[] { recs[0].SCADAAccessLevelID, recs[0].KIWIAccessLevelID, recs[0].CPAccessLevelID });

                bool[] diag = map.GetSignalssSelfDiagnostic();
                // The expected indexes 0, 18 and 52 follow the group offsets noted at the three
                // register writes above.
                Assert.Equal(new[] { 0, 18, 52 }, DeviceLink.On(diag));
                var info = new SensorInformation(map.GetInformationSetnsor(2));
                Assert.Equal(123456u, info.SerialNum);
                Assert.Equal(5, info.Diagnostic);
            });
        }

        [Fact]
        public void AnalogMeasureJournal_ReadsTheValuesTheCsvExportWrites()
        {
            // Journal 6 uses 196-byte records, with room for 100.
            link.Device.JournalInfo[6] = Info(196, 100, 2);
            link.Device.JournalRecords[6] = new List<byte[]> { AnalogRecord(5, T0, 250f), AnalogRecord(6, T0 + 600000, 260f) };
            link.Job(map =>
            {
                // As OscGrafik_ModelView.UpdateSettings: info, then record ind alone.
                JournalInformation info = map.GetJournalInformation(6);
                Assert.Equal(100u, info.RecordMaxCount);
                var recs = Enumerable.Range(0, (int)info.RecordCount).Select(i => new RecordJournalAnalogMeasure(map.GetRecordsJournalAnalogMeas(i, 1))).ToList();

                Assert.Equal(new ulong[] { 5, 6 }, recs.Select(r => r.RecordNumber));
                Assert.Equal(Local(T0 + 600000), recs[1].TimeStamp);
                // Record 1 (v = 260) gives scalars 260 to 264. In record 0 (v = 250), Ua runs 255
                // to 274 and Ta 275 to 294.
                Assert.Equal(new[] { 260f, 261f, 262f, 263f, 264f }, new[] { recs[1].Uab, recs[1].Iab, recs[1].TShkaf, recs[1].TPomesh, recs[1].Tasr });
                Assert.Equal(new[] { 255f, 274f, 275f, 294f }, new[] { recs[0].UaAkk[0], recs[0].UaAkk[19], recs[0].TaAkk[0], recs[0].TaAkk[19] });
            });
        }

        [Fact]
        public void Oscillograms_ListStartAndDownload_WithLongReplies()
        {
            link.Device.Oscillograms.Clear();
            for (int i = 0; i < 14; i++)            // 14 × 19 B: the list comes as a long reply
                link.Device.Oscillograms.Add(OscRecord(T0 + i * 1000, (uint)(2000 + i), (uint)(4000 + i), (byte)(i % 3), (ushort)(300 + i)));
            // This makes 4000 ASCII bytes (800 groups of five hex digits), varied enough that the
            // zlib output exceeds three 600-byte packs, as asserted below.
            byte[] content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 800).Select(i => (i * 7919 % 100000).ToString("x5"))));
            byte[] packed = Deflate(content);
            link.Device.Files["/OSC/0007.cff"] = packed;
            link.Device.ReportedFileSizes["/OSC/0007.cff"] = (uint)content.Length;
            link.Device.PackBlock = 600;            // each pack read comes as a long reply, read on with 0xF1
            link.Job(map =>
            {
                try
                {
                    ushort? count = map.ReadCountOscill();
                    Assert.Equal((ushort)14, count);
                    List<OscillInfomations> list = map.GetOscillsList(count.Value, 0);
                    Assert.Equal(14, list.Count);
                    Assert.Equal((Local(T0), 2000u, 4000u, (byte)0, (ushort)300), (list[0].dateTimeFile, list[0].durationOsc, list[0].sizeFile, list[0].TypeSign, list[0].IdSign));
                    // Record 13 gives T0 + 13000 ms, 2013, 4013, type 13 % 3 = 1 and id 313.
                    Assert.Equal((Local(T0 + 13000), 2013u, 4013u, (byte)1, (ushort)313), (list[13].dateTimeFile, list[13].durationOsc, list[13].sizeFile, list[13].TypeSign, list[13].IdSign));

                    Assert.True(map.PuskOscill());
                    Assert.Equal(1, link.Device.Registers[2]);

                    byte[] got = DownloadAsTheView(map, 7, out int size);
                    Assert.True(packed.Length > 3 * 600);
                    // Only the first size bytes are the file; the rest of the 4000-byte buffer
                    // stays zero.
                    Assert.Equal(packed, got.Take(size));
                    Assert.Equal(content, Inflate(got, size));

                    // The library's whole-file read: data after each 9-byte header, up to the end reply.
                    FileInfomations file = map.OpenFileInfPack(2, "/OSC/0007.cff");
                    Assert.Equal(packed, map.GetFilePack(file).Take(packed.Length));
                    Assert.NotNull(map.CloseFilePack(file.id));
                }
                finally
                {
                    // Set back to 241, the pack size the other tests expect, even if an assertion
                    // failed.
                    link.Device.PackBlock = 241;
                }
            });
        }

        [Fact]
        public void DownloadEverything_JournalsAndStatistics()
        {
            // Four records with v = 100·i and one signal i each, so number, Uab and signal id all
            // step with i.
            link.Device.JournalInfo[1] = Info(234, 1000, 4);
            link.Device.JournalRecords[1] = Enumerable.Range(0, 4).Select(i => SignalRecord((ulong)(10 + i), T0 + i * 1000, 100f * i, i)).ToList();
            link.Device.JournalInfo[2] = Info(64, 500, 2);
            link.Device.JournalRecords[2] = new List<byte[]> { SystemRecord(1, T0, "Пуск", 0, 0, 0), SystemRecord(2, T0, "Останов", 0, 0, 0) };
            link.Device.Registers[519] = 2;         // setting 7: batteries in the bank
            // Index 1 is expected to read the 62 registers after the first 62 from 3072, and
            // alignment index 1 the 24 after the first 24 from 7168. Distinct values let
            // RegisterBytes compare them byte for byte.
            for (int r = 0; r < 62; r++)
                link.Device.Registers[3072 + 62 + r] = (ushort)(0x100 + r);
            for (int r = 0; r < 24; r++)
                link.Device.Registers[7168 + 24 + r] = (ushort)(0x200 + r);
            link.Job(map =>
            {
                // As DownloadFiles_ModelView: signal journal in blocks of 3, system journal in
                // blocks of 20, records at RecordSize·j of each block.
                JournalInformation sig = map.GetJournalInformation(1);
                var signals = new List<RecordJournalSignalization>();
                // Four records in blocks of three: first = 0 reads 3 and first = 3 reads 1. Record
                // j sits at 234·j in its block.
                for (int first = 0; first < sig.RecordCount; first += 3)
                {
                    int n = Math.Min(3, (int)sig.RecordCount - first);
                    byte[] block = map.GetRecordsJournalSignalization(first, n);
                    signals.AddRange(Enumerable.Range(0, n).Select(j => new RecordJournalSignalization(block, (int)sig.RecordSize * j)));
                }
                Assert.Equal(new ulong[] { 10, 11, 12, 13 }, signals.Select(r => r.RecordNumber));
                Assert.Equal(new[] { 0f, 100f, 200f, 300f }, signals.Select(r => r.Uab));
                Assert.Equal(new[] { 0, 1, 2, 3 }, signals.Select(r => r.ListSignalIds.Single().SignalId));

                JournalInformation sys = map.GetJournalInformation(2);
                // Both system records come back in one read and are cut at 64·j.
                byte[] sysBlock = map.GetRecordsJournalSystem(0, (int)sys.RecordCount);
                Assert.Equal(new[] { "Пуск", "Останов" }, Enumerable.Range(0, 2).Select(j => new RecordJournalSystem(sysBlock, (int)sys.RecordSize * j).TextMessage));

                Assert.Equal(2, map.GetUstObj(7));
                Assert.Equal(RegisterBytes(3072 + 62, 62), map.GetStatistic(1));
                Assert.Equal(RegisterBytes(7168 + 24, 24), map.GetViravnivanieStatistic(1));
                // DownloadFileConfiguration reads the configuration as SettingsTests.ConfigurationFile_ does.
            });
        }

        [Fact]
        public void NoRecordsAndEmptyFiles_GiveEmptyResults_WithoutThrowing()
        {
            link.Device.JournalInfo[1] = Info(234, 1000, 0);
            link.Device.JournalRecords[1] = new List<byte[]>();
            link.Device.JournalInfo.Remove(6);
            link.Device.Oscillograms.Clear();
            link.Device.Files["/OSC/0003.cff"] = Array.Empty<byte>();
            link.Device.Files.Remove("/OSC/0004.cff");
            link.Job(map =>
            {
                Assert.Equal(0u, map.GetJournalInformation(1).RecordCount);
                Assert.Empty(map.GetRecordsJournalSignalization(0, 1));   // the view models stop on an empty read
                Assert.Null(map.GetJournalInformation(6));                 // no journal information: no graph
                Assert.Equal((ushort)0, map.ReadCountOscill());
                Assert.Empty(map.GetOscillsList(0, 0));
                Assert.Equal(0u, map.OpenFileInfPack(2, "/OSC/0003.cff").sizeFile);  // the view reports it and reads nothing
                Assert.Null(map.OpenFileInfPack(2, "/OSC/0004.cff"));
            });
        }

        // The download loop of Oscillograms_View.DoWork for one oscillogram: returns the buffer
        // and the byte count it hands to StreamHelpers.DecompressData.
        private static byte[] DownloadAsTheView(MMBaseDevice map, uint idOsc, out int sizeSignalMass)
        {
            // The id becomes four digits, so 7 opens /OSC/0007.cff.
            FileInfomations file = map.OpenFileInfPack(2, "/OSC/" + idOsc.ToString("0000") + ".cff");
            int count = (int)file.sizeFile;
            byte[] dataOsc = new byte[count];
            int offsetBuf = 0;
            bool bufferFull = false;
            sizeSignalMass = 0;
            while (offsetBuf < count && !bufferFull)
            {
                // Asks for 241 bytes while at least 241 of the expected size remain, otherwise for
                // the rest. With 100 left, 100 / 241 = 0, so it asks for 100 % 241 = 100.
                byte len = (count - offsetBuf) / 241 > 0 ? (byte)241 : (byte)((count - offsetBuf) % 241);
                byte[] dataRead = map.GetBlockFilePack(file.id, offsetBuf, len);
                if (dataRead == null || dataRead.Length < 9)
                    break;
                // Bytes 5 to 8 of the 9-byte reply header give the end offset of the data received
                // so far. The payload follows the header.
                int blockSize = Modbus.Utility.Convert.GetDWordInd(dataRead, 5);
                // A reply whose end offset goes backwards, runs past the buffer, or claims more
                // data than it carries stops the loop without copying.
                if (blockSize < offsetBuf || blockSize > count || blockSize - offsetBuf > dataRead.Length - 9)
                    break;
                // A header with no data marks the end of the file, and the offset reached so far
                // is its size.
                if (dataRead.Length == 9)
                {
                    sizeSignalMass = offsetBuf;
                    bufferFull = true;
                }
                Array.Copy(dataRead, 9, dataOsc, offsetBuf, blockSize - offsetBuf);
                // The offset moves to the reported end rather than by len, so a reply longer than
                // the request is taken whole.
                offsetBuf = blockSize;
            }
            Assert.NotNull(map.CloseFilePack(file.id));
            return dataOsc;
        }

        /// <summary>
        /// Record and oscillogram times are Unix milliseconds, turned into local time the way the
        /// expected values are.
        /// </summary>
        private static DateTime Local(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime;

        /// <summary>
        /// Two bytes per register, high byte first: 0x0101 becomes 0x01, 0x01.
        /// </summary>
        private byte[] RegisterBytes(int reg, int count) =>
            Enumerable.Range(reg, count).SelectMany(r => new[] { (byte)(link.Device.Registers[r] >> 8), (byte)link.Device.Registers[r] }).ToArray();

        private static byte[] Info(uint recordSize, uint maxCount, uint count)
        {
            // The 32-byte information block holds record size at byte 8, capacity at 12 and record
            // count at 16, all little-endian. The rest stays zero.
            var b = new byte[32];
            BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(8), recordSize);
            BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(12), maxCount);
            BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(16), count);
            return b;
        }

        // 234 B: no, time, 30 B signal bitmap, 7 floats (v, v+1 … v+6), Ua (v+10+x), Ta (v+40+x).
        private static byte[] SignalRecord(ulong no, long ms, float v, params int[] signals)
        {
            var b = new byte[234];
            BinaryPrimitives.WriteUInt64LittleEndian(b, no);
            BinaryPrimitives.WriteInt64LittleEndian(b.AsSpan(8), ms);
            // Each signal sets bit s % 8 of byte 16 + s / 8, so signal 17 sets bit 1 of byte 18.
            foreach (int s in signals)
                b[16 + s / 8] |= (byte)(1 << (s % 8));
            for (int k = 0; k < 7; k++)
                BinaryPrimitives.WriteSingleLittleEndian(b.AsSpan(46 + 4 * k), v + k);
            // Forty floats start at byte 74. For x < 20 they are voltages v + 10 + x, and from x =
            // 20 temperatures with ten added. The record ends at 74 + 160 = 234.
            for (int x = 0; x < 40; x++)
                BinaryPrimitives.WriteSingleLittleEndian(b.AsSpan(74 + 4 * x), v + 10 + x + (x < 20 ? 0 : 10));
            return b;
        }

        // 196 B: no, time, 5 floats (v … v+4), Ua (v+5+x), Ta (v+25+x).
        private static byte[] AnalogRecord(ulong no, long ms, float v)
        {
            var b = new byte[196];
            BinaryPrimitives.WriteUInt64LittleEndian(b, no);
            BinaryPrimitives.WriteInt64LittleEndian(b.AsSpan(8), ms);
            // 45 consecutive floats v + k from byte 16 fill the record to 16 + 180 = 196.
            for (int k = 0; k < 45; k++)
                BinaryPrimitives.WriteSingleLittleEndian(b.AsSpan(16 + 4 * k), v + k);
            return b;
        }

        // 64 B: no, time, 3 access ids, NUL-terminated text.
        private static byte[] SystemRecord(ulong no, long ms, string text, byte scada, byte kiwi, byte cp)
        {
            var b = new byte[64];
            BinaryPrimitives.WriteUInt64LittleEndian(b, no);
            BinaryPrimitives.WriteInt64LittleEndian(b.AsSpan(8), ms);
            b[16] = scada;
            b[17] = kiwi;
            b[18] = cp;
            // The text starts at byte 19 and the zeroed rest terminates it. More than 45 UTF-8
            // bytes would make CopyTo throw.
            Encoding.UTF8.GetBytes(text).CopyTo(b, 19);
            return b;
        }

        // 19 B: time, duration, size (LE), signal type, signal id (read with GetWord, high byte first).
        private static byte[] OscRecord(long ms, uint duration, uint size, byte type, ushort id)
        {
            var b = new byte[19];
            BinaryPrimitives.WriteInt64LittleEndian(b, ms);
            BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(8), duration);
            BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(12), size);
            b[16] = type;
            // Duration and size are little-endian, but the id is big-endian to match the
            // high-byte-first read.
            BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(17), id);
            return b;
        }

        private static byte[] Deflate(byte[] data)
        {
            using var ms = new MemoryStream();
            // ZLibStream wraps the deflate data in the 2-byte header and Adler-32 trailer. It is
            // disposed before ToArray so both are written out.
            using (var z = new ZLibStream(ms, CompressionLevel.Optimal))
                z.Write(data);
            return ms.ToArray();
        }

        private static byte[] Inflate(byte[] data, int count)
        {
            // Only the first count bytes are inflated, which leaves out the zero tail of the
            // download buffer.
            using var z = new ZLibStream(new MemoryStream(data, 0, count), CompressionMode.Decompress);
            using var ms = new MemoryStream();
            z.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
