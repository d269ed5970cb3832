/*
 * Checks the settings reads and writes against a simulated device whose register array, file table
 * and address come from a DeviceLink fixture that every test in the class shares. Each test seeds
 * registers, runs its calls inside link.Job against the map object it is handed, and compares the
 * results both with the values the map returns and with the raw registers. Because the register
 * array outlives each test, most tests first clear the ranges they check. The last test changes
 * the device address and puts it back, so the device stays reachable for the others.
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
    /// What the settings pages (functions, outputs DO1/DO2, communication, battery names,
    /// sensor network, general settings) read from and write to the device, as their view models
    /// do it.
    /// </summary>
    public class SettingsTests : IClassFixture<DeviceLink>
    {
        private readonly DeviceLink link;
        private readonly ushort[] reg;

        /// <summary>
        /// xUnit builds a new instance for each test but hands in the same fixture, so the address
        /// and register 0x100 are set again every time.
        /// </summary>
        public SettingsTests(DeviceLink link)
        {
            this.link = link;
            link.Device.Address = DeviceLink.Addr;
            reg = link.Device.Registers;
            reg[0x100] = 0xA000;
        }

        /// <summary>
        /// Turns a setting id into the int that SetUst takes.
        /// </summary>
        private static int Id(RepeyIdUst id) => (int)id;

        [Fact]
        public void FunctionSettings_NumbersAndFlags_WrittenAppliedAndReadBack()
        {
            // Clears the 66 registers from 1792 so that values left by an earlier test cannot
            // satisfy the asserts below.
            Array.Clear(reg, 1792, 66);
            reg[1792] = 0x0102;         // V301 and V804 on
            reg[1] = 0;

            link.Job(map =>
            {
                // Setting_Model writes value x Divider: 21.5 V -> 215, 0.29 A -> 29, 2.5 % -> 25
                Assert.True(map.SetUst(Id(RepeyIdUst.BFSW_SETID_UAB_MIN), 215));           // function 1
                // A negative value is stored as a 16-bit two's complement word: -20 becomes 65536
                // - 20 = 0xFFEC in register 1807.
                Assert.True(map.SetUst(Id(RepeyIdUst.BFSW_SETID_TKOMP_NIZ_STOP), -20));
                Assert.True(map.SetUst(Id(RepeyIdUst.BFSW_SETID_IRAZRIAD), -5));           // function 2
                Assert.True(map.SetUst(Id(RepeyIdUst.BFSW_SETID_IPODZ), 29));
                Assert.True(map.SetUst(Id(RepeyIdUst.BFSW_SETID_DU_VIRAVN), 25));          // function 10
                Assert.True(map.SetUst(Id(RepeyIdUst.BFSW_SETID_V101), true, 0));          // flags
                Assert.True(map.SetUst(Id(RepeyIdUst.BFSW_SETID_V804), false, 8));
                Assert.True(map.SetUst(Id(RepeyIdUst.BFSW_SETID_V813), true, 1));
                // Register 1, cleared above, holds 0x1111 once the settings are applied.
                Assert.True(map.ApplyUsts());
                Assert.Equal(0x1111, reg[1]);

                // Flag trace: 0x0102 with V101 setting bit 0 gives 0x0103, and V804 clearing bit 8
                // gives 0x0003. V813 sets bit 1 of the next register, 1793.
                Assert.Equal((215, (ushort)0xFFEC, 0x0003, 0x0002), (reg[1796], reg[1807], reg[1792], reg[1793]));
                int[] f1 = map.GetUstsCons(RepeyUst.ALG_SETTINGS_1);
                Assert.Equal((215, -20), (f1[0], f1[Array.IndexOf(RepeyUst.ALG_SETTINGS_1, RepeyIdUst.BFSW_SETID_TKOMP_NIZ_STOP)]));
                Assert.Equal(new[] { -5, 29 }, map.GetUstsConsReadEachAddr(RepeyUst.ALG_SETTINGS_2).Take(2));
                Assert.Equal(25, map.GetUstsConsReadEachAddr(RepeyUst.ALG_SETTINGS_10)[0]);
                // The flag list runs across both registers, 16 entries each, so bit 1 of register
                // 1793 comes out as index 16 + 1 = 17.
                Assert.Equal(new[] { 0, 1, 17 }, DeviceLink.On(map.GetUstsConsBool(RepeyUst.ALG_SETTINGS_BOOL)));  // V101, V301, V813
            });
        }

        [Fact]
        public void OutputsDo1Do2_StateLogicTimingLinkedSignals_AndAlarmReset()
        {
            Array.Clear(reg, 1872, 114);
            reg[304] = 1;               // DI on
            reg[305] = 2;               // DO2 on, DO1 off

            link.Job(map =>
            {
                // GetDO reads one bit per output from register 305: the value 2 has only bit 1
                // set, so DO1 is off and DO2 is on.
                Assert.Equal(new[] { false, true }, map.GetDO());

                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_DO1_LOG), true, 0));
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_DO1_INV), true, 3));
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_DO2_DELAY), true, 1));
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_DO1_T_DELAY), 1250));        // 12.5 s x 100
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_DO2_T_VOZVR), 360000));      // 3600 s x 100
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_DO1_NAME), "Авария АБ"));
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_DO2_NAME), "Предупреждение"));
                Assert.True(map.SetIdDo1(0, 5));
                Assert.True(map.SetIdDo1(5, 299));
                Assert.True(map.SetIdDo2(2, 300));

                // read back as settingsDO parses the 114 registers: DO1 at byte 0, DO2 at byte 114
                byte[] s = map.GetSettingsDO();
                // 114 registers give 228 bytes, which are 114 bytes for each output.
                Assert.Equal(228, s.Length);
                var expected = new[]
                {
                    (at: 0, flags: 0b1001, delay: 1250, back: 0, signs: new uint[] { 5, 0, 0, 0, 0, 299 }, name: "Авария АБ"),
                    (at: 114, flags: 0b0010, delay: 0, back: 360000, signs: new uint[] { 0, 0, 300, 0, 0, 0 }, name: "Предупреждение"),
                };
                foreach (var e in expected)
                {
                    // The flags sit in the low nibble of the second byte. DO1_LOG sets bit 0 and
                    // DO1_INV sets bit 3, giving 0b1001. DO2_DELAY sets bit 1, giving 0b0010.
                    Assert.Equal(e.flags, s[e.at + 1] & 0x0F);
                    Assert.Equal((e.delay, e.back), (Convert.GetDWord(s, e.at + 2), Convert.GetDWord(s, e.at + 6)));
                    // The six linked signals start at byte 10 and are 4 bytes apart, but only
                    // their first word is compared.
                    Assert.Equal(e.signs, Enumerable.Range(0, 6).Select(i => (uint)Convert.GetWord(s, e.at + 10 + 4 * i)));
                    // The name takes the last 40 bytes of the block, from 74 to 114, and the NUL
                    // padding is stripped.
                    Assert.Equal(e.name, Convert.GetString(s, e.at + 74, 40).Replace("\0", ""));
                }

                Assert.True(map.SjemAlarm());
                // After SjemAlarm, register 1 reads 0xA081.
                Assert.Equal(0xA081, reg[1]);
            });
        }

        [Fact]
        public void Communication_AddressSpeedParityStopBits_Written()
        {
            Array.Clear(reg, 2032, 4);

            link.Job(map =>
            {
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_address), 17));
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_speed), 5));      // list choice 5: 115200
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_parity), 2));
                Assert.True(map.SetUst(Id(RepeyIdUst.SETID_stopbits), 1));   // two stop bits
                // The four communication settings go to registers 2032 to 2035 unchanged, with no
                // scaling.
                Assert.Equal(new ushort[] { 17, 5, 2, 1 }, reg[2032..2036]);
                Assert.Equal(new[] { 17, 5, 2, 1 }, map.GetUstsCons(RepeyUst.COMMUN_SETTINGS_7));
            });
        }

        [Fact]
        public void BatteryNamesAndDates_ReadChangeOne_CopyToAll()
        {
            // Register 519 holds the battery count, which GetUstObj returns below.
            reg[519] = 3;
            string[] names = { "АКБ 1", "АКБ 2", "Аккумулятор №3" };
            DateTime[] dates = { new DateTime(2023, 5, 1), new DateTime(2024, 6, 2), new DateTime(2025, 7, 3) };
            for (int i = 0; i < 3; i++)
            {
                // Battery i has a 32-wide name slot at 715 + 32i and a date 4 registers wide at
                // 1355 + 4i.
                link.PutText(715 + 32 * i, 32, names[i]);
                link.PutSeconds(1355 + 4 * i, dates[i]);
            }

            link.Job(map =>
            {
                int count = (int)map.GetUstObj(Id(RepeyIdUst.BFSW_SETID_NA));
                Assert.Equal(names, Enumerable.Range(0, count).Select(map.GetNameAkk));
                Assert.Equal(dates, map.GetDateTimeAkks(count));

                // battery 2 edited, then copied to the others (CopyDataInAllAkb)
                var date = new DateTime(2026, 1, 20);
                // With count 3, i % count visits batteries 1, 2, 0, so the edited battery is
                // written first and the others after it.
                for (int i = 1; i < 1 + count; i++)
                {
                    Assert.True(map.SetNameAkk(i % count, "Ряд 2, место 7"));
                    map.SetDateTimeAkk(i % count, date);
                }
                Assert.All(Enumerable.Range(0, count).Select(map.GetNameAkk), n => Assert.Equal("Ряд 2, место 7", n));
                Assert.All(map.GetDateTimeAkks(count), d => Assert.Equal(date, d));
            });
        }

        [Fact]
        public void SensorNetwork_RegisterBindUnbindDisable()
        {
            // Clears the whole sensor block, from 1435 up to but not including 1745.
            Array.Clear(reg, 1435, 1745 - 1435);
            reg[519] = 4;
            // Cell k keeps its serial in two registers at 1481 + 2k. A nonzero value there makes
            // the cell count as taken.
            for (int k = 2; k < 18; k++)
                reg[1481 + 2 * k] = (ushort)(1000 + k);     // cells 2..17 hold registered sensors

            link.Job(map =>
            {
                // AddSerialToList: first free cell, name "MTBR-" + 9 digits, serial
                var cells = new int[3];
                string[] serials = { "131072", "123456", "7" };
                for (int n = 0; n < serials.Length; n++)
                {
                    // A false entry marks a cell with no serial, so IndexOf finds the first free
                    // one. That gives cells 0 and 1, then 18, because 2 to 17 are taken.
                    cells[n] = Array.IndexOf(map.GetIsFreeCellSesor(), false);
                    Assert.True(map.SetNameSensor(cells[n], "MTBR-" + serials[n].PadLeft(9, '0')));
                    // 131072 does not fit in 16 bits, so reading it back checks that the serial is
                    // stored as a full 32-bit value.
                    Assert.True(map.SetSerialSensor(cells[n], uint.Parse(serials[n])));
                }
                Assert.Equal(new[] { 0, 1, 18 }, cells);
                uint[] sn = map.GetSerialSensor(22);
                Assert.Equal(new uint[] { 131072, 123456, 7 }, new[] { sn[0], sn[1], sn[18] });
                Assert.Equal(Enumerable.Range(0, 19), DeviceLink.On(map.GetIsFreeCellSesor()));
                Assert.Equal("MTBR-000131072", map.GetNameSensor(0));

                // BindSensorsToAkk: id = cell + 1 on channel 1; to battery 3, the cabinet, the room
                Assert.True(map.SetIdSensorOnAkk(2, 1) & map.SetChanelsSensorOnAkk(2, 1) & map.SetIsUseSensorsIdx(0, true));
                Assert.True(map.SetIdSensorCabinet(0, 2) & map.SetChanelsSensorCabinet(0, 1) & map.SetIsUseSensorsIdx(1, true));
                Assert.True(map.SetIdSensorPomesh(0, 19) & map.SetChanelsSensorPomesh(0, 1) & map.SetIsUseSensorsIdx(18, true));
                Assert.Equal(new uint[] { 0, 0, 1, 0 }, map.GetIdsSensorOnAkk(4));
                Assert.Equal(new ushort[] { 0, 0, 1, 0 }, map.GetChanelsSensorOnAkk(4));
                Assert.Equal((2u, 1u, 19u, 1u), (map.GetIdSensorCabinet(), map.GetChanelSensorCabinet(), map.GetIdSensorPomesh(), map.GetChanelSensorPomesh()));
                Assert.Equal(new[] { 0, 1, 18 }, DeviceLink.On(map.GetIsUseSensorsIdx()));

                // UnBindSensorsOfAkk: unbound and removed; UnBindSensorsOfCab(false): disabled, stays registered
                map.SetChanelsSensorOnAkk(2, 0);
                // uint.MaxValue reads back as 0xFFFF, so the id is kept in 16 bits.
                map.SetIdSensorOnAkk(2, uint.MaxValue);
                map.SetIsUseSensorsIdx(0, false);
                // Clearing the serial frees cell 0. Cell 1 keeps its serial, so it stays
                // registered while disabled, and the taken cells become 1 to 18.
                map.SetSerialSensor(0, 0);
                map.SetChanelsSensorCabinet(0, 0);
                map.SetIdSensorCabinet(0, uint.MaxValue);
                map.SetIsUseSensorsIdx(1, false);
                Assert.Equal((0xFFFFu, (ushort)0), (map.GetIdsSensorOnAkk(4)[2], map.GetChanelsSensorOnAkk(4)[2]));
                Assert.Equal((0xFFFFu, 0u), (map.GetIdSensorCabinet(), map.GetChanelSensorCabinet()));
                Assert.Equal(new[] { 18 }, DeviceLink.On(map.GetIsUseSensorsIdx()));
                Assert.Equal(Enumerable.Range(1, 18), DeviceLink.On(map.GetIsFreeCellSesor()));
            });
        }

        [Fact]
        public void ConfigurationFile_OpenReadClose_GivesTheDevicesBytes()
        {
            var file = new byte[500];
            // The fixed seed makes the file contents the same on every run.
            new Random(5).NextBytes(file);
            link.Device.Files["/PRJ/project.bin"] = file;

            link.Job(map =>
            {
                // as Settings_ModelView.GetConfigWithoutDialog: blocks of 241 bytes, data from byte 5
                FileInfomations inf = map.OpenFileInf(0x02, "/PRJ/project.bin");
                Assert.Equal(500u, inf.sizeFile);
                var got = new byte[inf.sizeFile];
                // 500 bytes are read as blocks of 241, 241 and 18. Each length is at most 241, so
                // it fits the byte cast, and each reply carries its data from offset 5.
                for (int cur = 0; cur < got.Length; cur += 241)
                {
                    byte len = (byte)Math.Min(241, got.Length - cur);
                    byte[] d = map.GetBlockFile(inf.id, cur, len);
                    Array.Copy(d, 5, got, cur, len);
                }
                Assert.Equal(file, got);
                Assert.NotNull(map.CloseFile(inf.id));
            });
        }

        [Fact]
        public void PoFlags_OnlyTheEditedBitsOfTheOneRegister()
        {
            // The neighbouring registers 0x381 and 0x385 must come through the two calls
            // unchanged.
            reg[0x380] = 0b000110; reg[0x381] = 0x1234;
            reg[0x384] = 0b100001; reg[0x385] = 0x5678;
            bool[] edit = { true, true, false, false, false, true }, val = { true, false, false, false, false, false };
            link.Job(map =>
            {
                map.SetOscPoFlags(edit, val);
                map.SetPoFlags(edit, val);
            });
            // Only the edited bits 0, 1 and 5 take the values in val. 0b000110 becomes 0b000101,
            // with bit 2 kept, and 0b100001 becomes 0b000001.
            Assert.Equal(new ushort[] { 0b000101, 0x1234, 0b000001, 0x5678 }, new[] { reg[0x380], reg[0x381], reg[0x384], reg[0x385] });
        }

        [Fact]
        public void NoAnswer_ReadsGiveNull_WritesGiveFalse_NothingThrows()
        {
            link.Job(map =>
            {
                // With the address changed, the device gets no request meant for it. The finally
                // block puts the address back so that later tests using the shared fixture still
                // get answers.
                link.Device.Address = 9;
                try
                {
                    Assert.Null(map.GetUstsCons(RepeyUst.COMMUN_SETTINGS_7));
                    Assert.Null(map.GetUstsConsReadEachAddr(RepeyUst.ALG_SETTINGS_2));
                    Assert.False(map.SetUst(Id(RepeyIdUst.BFSW_SETID_V101), true, 0));
                    Assert.False(map.SetIsUseSensorsIdx(3, true));
                    Assert.Null(map.GetIsFreeCellSesor());
                }
                finally
                {
                    link.Device.Address = DeviceLink.Addr;
                }
            });
        }
    }
}
