/*
 * Checks the Repey map reads behind the monitoring pages against register layouts written straight
 * into the shared simulated device. Layouts are written as floats and dwords through the fixture
 * helpers, as bits through SetBit, and as text and dates. Each test writes its layout first, then
 * asserts inside link.Job, which hands the job the map. Commands are checked by reading register 1
 * back after each call. The last test shows that reads give null instead of throwing when the
 * device stops answering.
 */
using System;
using System.Linq;
using Modbus.MemoryMap.MemoryMapDevice;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using Xunit;
using Convert = Modbus.Utility.Convert;

namespace ModbusLib.Tests
{
    /// <summary>
    /// What the monitoring pages (bank header, battery tiles, current values, diagrams,
    /// statistics, one battery's page) read from the device, as their view models use it.
    /// </summary>
    public class MonitoringTests : IClassFixture<DeviceLink>
    {
        private readonly DeviceLink link;
        /// <summary>
        /// Alias of the device's register array: anything written through reg changes what the
        /// device answers.
        /// </summary>
        private readonly ushort[] reg;

        public MonitoringTests(DeviceLink link)
        {
            this.link = link;
            link.Device.Address = DeviceLink.Addr;
            reg = link.Device.Registers;
            // Set before every test because the fixture, and so this array, is shared by all tests
            // of the class.
            reg[0x100] = 0xA000;
        }

        /// <summary>
        /// Bit n of a field that starts at register "at" is bit n % 16 of register at + n / 16. For
        /// example, bit 17 from 1792 is bit 1 of register 1793.
        /// </summary>
        private void SetBit(int at, int bit) => reg[at + bit / 16] |= (ushort)(1 << (bit % 16));

        [Fact]
        public void CurrentValues_OfTheBankAndOfEveryBattery_AsTheDeviceHoldsThem()
        {
            float[] bank = Enumerable.Range(0, 22).Select(i => 200.5f + i).ToArray();
            bank[1] = -12.25f;                                   // discharge current
            // Values come in groups of six per battery. Slot 1 of battery index k is 20 + k,
            // because the integer division i / 6 gives k. Every other slot is 12.5 + i / 100.
            float[] akk = Enumerable.Range(0, 120).Select(i => i % 6 == 1 ? 20f + i / 6 : 12.5f + i / 100f).ToArray();
            for (int i = 0; i < bank.Length; i++)
                link.PutFloats(0x980 + 2 * i, bank[i]);
            for (int i = 0; i < akk.Length; i++)
                link.PutFloats(0x9C0 + 2 * i, akk[i]);

            link.Job(map =>
            {
                float[] b = map.GetAOSSecondary();
                // header: Uab, Iab, U ripple, I ripple, T of the bank, cabinet, room
                Assert.Equal(new[] { 200.5f, -12.25f, 206.5f, 207.5f, 214.5f, 217.5f, 218.5f },
                    new[] { b[0], b[1], b[6], b[7], b[14], b[17], b[18] });
                // Beyond the header picks, the whole 22-value array must match, including the
                // order.
                Assert.Equal(bank, b);
                float[] a = map.GetAOSSecondaryAkk();
                Assert.Equal(akk, a);                            // 240 registers: three requests
                // Battery 2 is index 1: U is a[6] = 12.5 + 0.06, and T is a[7] = 20 + 7 / 6 = 21.
                Assert.Equal((12.5f + 6 / 100f, 21f), (a[1 * 6], a[1 * 6 + 1]));      // battery 2: U, T
                // Battery 20 is index 19: U is a[114] = 12.5 + 1.14, and T is a[115] = 20 + 115 /
                // 6 = 39.
                Assert.Equal((12.5f + 114 / 100f, 39f), (a[19 * 6], a[19 * 6 + 1])); // battery 20
            });
        }

        [Fact]
        public void DiscreteSignals_DoPoBss_AndTheAlarmLevelsTheyGive()
        {
            // The bit areas are cleared first, since other tests of the class set bits in the same
            // registers.
            Array.Clear(reg, 320, 44);
            Array.Clear(reg, 0x170, 68);
            Array.Clear(reg, 0x1D0, 5);
            Array.Clear(reg, 1792, 2);
            SetBit(320, 0);             // bank voltage low
            SetBit(320, 9);             // bank current ripple high
            SetBit(320, 64 + 1);        // SIGN_ALARM_2, battery 2
            SetBit(320, 256 + 3);       // SIGN_WARN_3 (short circuit), battery 4
            // 608 + 19 = 627, which is bit 3 of register 320 + 39 = 359.
            SetBit(320, 608 + 19);      // balancing allowed, battery 20
            SetBit(0x170, 3);           // PO signal 3
            SetBit(0x170, 2 * 32 + 4);  // second PO block, battery 5
            SetBit(0x1D0, 6 + 2);       // battery 3: link to its sensor lost
            SetBit(1792, 5);            // V801: low bank voltage is an alarm
            SetBit(1792, 16 + 1);       // V813: SIGN_ALARM_* are alarms

            link.Job(map =>
            {
                // GetDOS(16, 0) reads only the first 16 flags, the bank header bits.
                bool[] head = map.GetDOS(16, 0);
                // These flags come from 1792. Bit 17 set above is bit 1 of register 1793, so it
                // reads back at index 17.
                bool[] flags = map.GetUstsConsBool(RepeyUst.ALG_SETTINGS_BOOL);
                Assert.Equal(new[] { 0, 9 }, DeviceLink.On(head));
                Assert.Equal(new[] { 5, 17 }, DeviceLink.On(flags));
                // header colours (MonInfo): U of the bank red (V801 at [5]), I ripple yellow (V807 at [11])
                Assert.True(head[0] && flags[5]);
                // Flag 11 is clear while ripple bit 9 is set, which selects the lesser colour.
                Assert.True(head[9] && !flags[11]);

                bool[] dos = map.GetDOS();
                // With no arguments, GetDOS returns an array that reaches at least index 627, with
                // each bit at the index it was set at.
                Assert.Equal(new[] { 0, 9, 65, 259, 627 }, DeviceLink.On(dos));
                // A start offset shifts indexes: bit 627 read 20 flags from 608 lands at 19.
                Assert.Equal(new[] { 19 }, DeviceLink.On(map.GetDOS(20, 608)));
                Assert.Equal(new[] { 7 }, DeviceLink.On(map.GetDOS(8, 620)));    // 627 from an unaligned offset

                bool[] po = map.GetPO();
                Assert.Equal(15 + 16 * 20, po.Length);
                // In the registers each PO block starts 32 bits after the previous one. In the
                // array the first block holds 15 entries and each later one 20, so register bit 2
                // * 32 + 4 lands at 15 + 20 + 4 = 39.
                Assert.Equal(new[] { 3, 15 + 20 + 4 }, DeviceLink.On(po));
                // BSS keeps register positions: bit 6 + 2 from 0x1D0 comes back at index 8.
                Assert.Equal(new[] { 6 + 2 }, DeviceLink.On(map.GetBSS()));
            });
        }

        [Fact]
        public void Statistics_PerBattery_AndTheirResets_SendTheNamedCommands()
        {
            // 62 registers per battery: 31 dwords (hours); 24 per battery: 12 monthly counters
            foreach (int b in new[] { 0, 2 })
            {
                for (int k = 0; k < 31; k++)
                    link.PutDword(3072 + 62 * b + 2 * k, (uint)(70000 * b + 3 * k));
                for (int m = 0; m < 12; m++)
                    link.PutDword(7168 + 24 * b + 2 * m, (uint)(100 * b + m));
            }

            link.Job(map =>
            {
                foreach (int b in new[] { 0, 2 })
                {
                    byte[] stat = map.GetStatistic(b);
                    Assert.Equal(124, stat.Length);
                    // Each of the 124 bytes' 31 dwords is read with GetDWord at 4 * k and must
                    // equal what PutDword stored. For battery 2 and k = 1, that is 140003.
                    Assert.Equal(Enumerable.Range(0, 31).Select(k => 70000 * b + 3 * k), Enumerable.Range(0, 31).Select(k => Convert.GetDWord(stat, 4 * k)));
                    byte[] virav = map.GetViravnivanieStatistic(b);
                    Assert.Equal(48, virav.Length);
                    Assert.Equal(Enumerable.Range(0, 12).Select(m => 100 * b + m), Enumerable.Range(0, 12).Select(m => Convert.GetDWord(virav, 4 * m)));
                }

                // Each command is one write to register 1, checked right after the call. The
                // per-battery ones carry their argument 2 in the low byte, while the bank-wide
                // resets give 0xFF there.
                Assert.True(map.ResetStatisctic());
                Assert.Equal(0x1FFF, reg[1]);
                Assert.True(map.ResetStatiscticAkk(2));
                Assert.Equal(0x2002, reg[1]);
                Assert.True(map.ResetStatiscticVirav());
                Assert.Equal(0x20FF, reg[1]);
                Assert.True(map.ResetStatiscticViravnAkk(2));
                Assert.Equal(0x2102, reg[1]);
                Assert.True(map.ViravnPuskAlgoritm());      // the "Выравнивание" button
                Assert.Equal(0x2200, reg[1]);
            });
        }

        [Fact]
        public void Diagram_LimitLinesComeFromTheSettings_ChargeLimitsWhenCharging()
        {
            reg[519] = 3;                              // batteries in the bank
            reg[1827] = 105; reg[1829] = 144; reg[1830] = 147;   // U min, max, max when charging, x10
            reg[1833] = 5; reg[1835] = 40; reg[1836] = 45;       // T min, max, max when charging
            Array.Clear(reg, 320, 2);
            SetBit(320, 5);                            // charging

            link.Job(map =>
            {
                // Register 519 is what GetUstObj(7) returns.
                Assert.Equal(3, (int)map.GetUstObj(7));
                float[] limits = map.GetUstsConsReadEachAddrFloat(new[]
                {
                    RepeyIdUst.BFSW_SETID_UA_MIN, RepeyIdUst.BFSW_SETID_UA_MAKS, RepeyIdUst.BFSW_SETID_UA_MAKS_ZAR,
                    RepeyIdUst.BFSW_SETID_TA_MIN, RepeyIdUst.BFSW_SETID_TA_MAKS, RepeyIdUst.BFSW_SETID_TA_MAKS_ZAR,
                });
                // The voltage settings are scaled down by ten, so 105 reads as 10.5 and 147 as
                // 14.7. The temperatures are unscaled, so 40 stays 40.
                Assert.Equal(new[] { 10.5f, 14.4f, 14.7f, 5f, 40f, 45f }, limits);
                bool[] dos = map.GetDOS(16, 0);
                Assert.True(dos[5]);                   // MonDiagram then draws limits[2] and limits[5]
                Assert.False(dos[4]);
            });
        }

        [Fact]
        public void OneBatteryPage_ValuesNameDateFlags_AndAlarmReset()
        {
            Array.Clear(reg, 320, 44);
            Array.Clear(reg, 0x1D0, 5);
            // The two batteries differ in index, channel, name (including Cyrillic text) and date,
            // so every per-battery stride is exercised.
            var batteries = new[]
            {
                (num: 1, u: 13.05f, t: 24.5f, channel: (ushort)1, name: "АКБ №2", date: new DateTime(2024, 3, 15)),
                (num: 4, u: 12.8f, t: 31f, channel: (ushort)2, name: "Ряд 1, место 5", date: new DateTime(2025, 11, 2)),
            };
            foreach (var b in batteries)
            {
                // Per battery number num: U and T are floats 6 * num and 6 * num + 1 from 0x9C0.
                // For num = 4, U starts at 0x9C0 + 48.
                link.PutFloats(0x9C0 + 2 * (b.num * 6), b.u);
                link.PutFloats(0x9C0 + 2 * (b.num * 6 + 1), b.t);
                reg[1455 + b.num] = b.channel;
                // Names are 32 registers apart from 715, so battery index 4's name starts at 843.
                // Dates are four registers apart from 1355.
                link.PutText(715 + 32 * b.num, 32, b.name);
                link.PutSeconds(1355 + 4 * b.num, b.date);
            }
            SetBit(320, 480 + 4);       // battery 5: check box 5 of its page
            // Each flag belongs to exactly one of the two batteries, so each battery must see only
            // its own.
            SetBit(0x1D0, 28 + 1);      // battery 2: check box 6

            link.Job(map =>
            {
                bool[] dos = map.GetDOS();
                bool[] bss = map.GetBSS();
                foreach (var b in batteries)
                {
                    Assert.Equal(b.u, map.GetAOSSecondaryAkk(b.num * 6));
                    Assert.Equal(b.t, map.GetAOSSecondaryAkk(b.num * 6 + 1));
                    Assert.Equal(b.channel, map.GetChanelSensorOnAkk(b.num));
                    Assert.Equal(b.name, map.GetNameAkk(b.num));
                    Assert.Equal(b.date, map.GetDateTimeAkk(b.num));
                    Assert.Equal(b.num == 4, dos[480 + b.num]);
                    Assert.Equal(b.num == 1, bss[28 + b.num]);
                    // The link-lost bits 6 + num were cleared above and none were set.
                    Assert.False(bss[6 + b.num]);
                }
                Assert.True(map.SjemAlarm());
                // SjemAlarm is a single command word written to register 1.
                Assert.Equal(0xA081, reg[1]);
            });
        }

        [Fact]
        public void NoAnswer_ReadsGiveNull_AndNothingThrows()
        {
            link.Job(map =>
            {
                // The address is changed inside the job, so the map already handed over gets no
                // reply to any request.
                link.Device.Address = 9;
                try
                {
                    Assert.Null(map.GetAOSSecondary());
                    Assert.Null(map.GetDOS());
                    Assert.Null(map.GetUstsConsReadEachAddrFloat(new[] { RepeyIdUst.BFSW_SETID_UA_MIN, RepeyIdUst.BFSW_SETID_UA_MAKS }));
                    Assert.Null(map.GetStatistic(0));
                    Assert.Null(map.GetNameAkk(0));
                }
                finally
                {
                    // Restored in finally so the other tests of the class find the device
                    // answering again.
                    link.Device.Address = DeviceLink.Addr;
                }
            });
        }
    }
}
