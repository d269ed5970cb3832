using System;
using System.IO;
using System.Linq;
using Modbus.MemoryMap.MemoryMapDevice;
using ModbusLib.ModbusClient.MemoryMapDevice.RepeyData;
using Xunit;

namespace ModbusLib.Tests
{
    /// <summary>
    /// Issue 8: device information, firmware update, calibration and the device clock, called the
    /// way the program's view models call them.
    /// </summary>
    public class DevicePageTests : IClassFixture<DeviceLink>
    {
        private readonly DeviceLink link;

        public DevicePageTests(DeviceLink link)
        {
            this.link = link;
            // xUnit builds a new instance for each test while the fixture lives for the whole
            // class. Resetting the address and register 0x100 here means a test that changed
            // either cannot leave the next one with a silent or unidentified device.
            link.Device.Address = DeviceLink.Addr;
            link.Device.Registers[0x100] = 0xA000;
        }

        [Fact]
        public void DeviceInformation_AsTheStandInHoldsIt()
        {
            ushort[] regs = link.Device.Registers;
            // The map is expected to join the two words low word first: 0x1234 << 16 | 0x5678 =
            // 0x12345678.
            regs[284] = 0x5678;                     // serial, low word first
            regs[285] = 0x1234;
            // Day from bit 11, month in bits 7 to 10 and years past 2000 in the low 7 bits:
            // 15·2048 + 3·128 + 21 = 31125.
            regs[259] = 15 << 11 | 3 << 7 | 21;     // production: day 15, month 3, year 2021 (as the setter packs it)
            // Minutes in the high byte, hours in the low byte: 30·256 + 14 = 7694.
            regs[260] = 30 << 8 | 14;               // 14:30
            // Each version part takes two registers, with the value in the first. GetVersionPO
            // shows the revision in hex, which is why it reads "(#1a)".
            new ushort[] { 1, 0, 12, 0, 3, 0, 0x1a, 0 }.CopyTo(regs, 290);  // 1.12.3, revision 0x1a
            regs[298] = 2;                          // BLE 2.5
            regs[299] = 5;
            // Bit 1 of register 1480 is sensor 16 + 1 = 17. The count expected below is the number
            // of set bits over both words: 3 + 1 = 4.
            regs[1479] = 0b1011;                    // sensors 0, 1, 3 and 17 in use
            regs[1480] = 0b10;
            link.Job(map =>
            {
                Assert.Equal(0x12345678, map.GetSerialNum());
                Assert.Equal(new DateTime(2021, 3, 15, 14, 30, 0), map.GetDateTimeProductionDevice());
                // The round trip uses February 29, so the setter and getter must agree on the
                // packing for a leap day.
                map.SetDateTimeProductionDevice(new DateTime(2024, 2, 29, 9, 5, 0));
                Assert.Equal(new DateTime(2024, 2, 29, 9, 5, 0), map.GetDateTimeProductionDevice());
                regs[259] = 21;                     // no day or month set: no date, no exception
                Assert.Equal(new DateTime(), map.GetDateTimeProductionDevice());
                Assert.Equal("1.12.3", map.GetVersionPOShort());
                Assert.Equal("1.12.3(#1a)", map.GetVersionPO());
                Assert.Equal("2.5.0", map.GetVersionBLE());
                Assert.Equal(4u, map.GetCountSensors());
            });
        }

        [Fact]
        public void FirmwareUpdate_WritesTheFileInBlocks_ThenUpdates()
        {
            byte[] firmware = Enumerable.Range(0, 600).Select(i => (byte)(i * 13 + 1)).ToArray();
            const string path = "/FIRMWARE/imt_fw_arctium_base-cm7_1.13.0.enc";
            link.Job(map =>
            {
                // Update_ModelView.DoWork1 first reads the configuration as SettingsTests.ConfigurationFile_ does;
                // Update_ModelView.DoWork: open, 235-byte blocks, close, then the update command.
                byte[] id = map.OpenFile(0, path);
                var stream = new MemoryStream(firmware);
                var pkt = new byte[235];
                int offset = 0, blocks = 0;
                // With 235-byte blocks, 600 bytes go out as 235, 235 and 130 at offsets 0, 235 and
                // 470, which gives three blocks. curLen bounds the last write because pkt still
                // holds old bytes past 130.
                while (offset < stream.Length)
                {
                    int curLen = stream.Read(pkt, 0, pkt.Length);
                    Assert.NotNull(map.SetBlockFile(id[0], offset, pkt, curLen));
                    offset += curLen;
                    blocks++;
                }
                Assert.NotNull(map.CloseFile(id[0]));
                Assert.Equal(3, blocks);
                Assert.Equal(firmware, link.Device.Files[path]);
                Assert.True(map.UpdatePO());
            });
        }

        [Fact]
        public void Calibration_BaseUnitAndOneSensor_ReadWriteSaveAndFactory()
        {
            ushort[] regs = link.Device.Registers;
            regs[311] = 1;                          // FCiC mode on
            // Channel data starts six registers into the channel block. Each float takes two
            // registers, so 12.5, 100 and 4000 fill registers 8454 to 8459.
            link.PutFloats(8448 + 6, 12.5f, 100f, 4000f);     // base channel 1: value, ADC min, max
            // The map is expected to return calibration dates in local time. Local builds the
            // expected value the same way, so the check does not depend on the machine's time
            // zone.
            link.PutSeconds(8208, 1767225600);                // base calibration date
            link.PutFloats(8960 + 6, 3.25f, 50f, 3000f);      // sensor channel 1
            link.PutSeconds(8720, 1767312000);                // sensor calibration date
            regs[8707] = 0;                         // sensor command state: done
            link.Job(map =>
            {
                // Calibr_ModelView.UpdateSettings / UpdateData, base unit.
                Assert.True(map.SetTypeValueFCiC(false));
                Assert.Equal(0, regs[8192]);
                Assert.True(map.GetIsFCiC());
                Assert.Equal(Local(1767225600), map.GetBasaDateCalibr());
                ChannelsData data = map.GetBasaChanelData(1);
                Assert.Equal(new[] { 12.5f, 100f, 4000f }, new[] { data.constVal, data.AdcMinVal, data.AdcMaxVal });
                // The offset and factor go to interval 2 of channel 1 and are read back through
                // the channel settings, so a write to the wrong interval would show.
                Assert.True(map.SetBasaKoefOffset(1, 2, 1.5f));     // K/B edits are written at once
                Assert.True(map.SetBasaKoefTransform(1, 2, 0.98f));
                IntervalSetting basa = map.GetBasaChanelSettings(1).intervalSettings[2];
                Assert.Equal((1.5f, 0.98f), (basa.offset, basa.koefT));
                // Saving, factory restore and leaving the page are each expected to put their own
                // command word in register 1: 0xA0B3, 0xA0B2 and 0xA0A0.
                Assert.True(map.SaveTableCalibr());
                Assert.Equal(0xA0B3, regs[1]);
                Assert.True(map.RecoveryFactoryTableCalibr());
                Assert.Equal(0xA0B2, regs[1]);

                // Sensor 3: select, command 0 (read), date, data, K/B, write (2) and factory (4).
                Assert.True(map.SetIdxCurSens(3));
                Assert.True(map.SetCommandSens(0));
                Assert.Equal((ushort)0, map.GetSostCommand());
                Assert.Equal(3, regs[8705]);
                Assert.Equal(Local(1767312000), map.GetSensorDateCalibr(3));
                data = map.GetChanelData(3, 1);
                Assert.Equal(new[] { 3.25f, 50f, 3000f }, new[] { data.constVal, data.AdcMinVal, data.AdcMaxVal });
                Assert.True(map.SetSensKoefOffset(3, 1, 2, -0.5f));
                Assert.True(map.SetSensKoefTransform(3, 1, 2, 1.02f));
                IntervalSetting sens = map.GetChanelSettings(3, 1).intervalSettings[2];
                Assert.Equal((-0.5f, 1.02f), (sens.offset, sens.koefT));
                Assert.True(map.SetCommandSens(2));
                Assert.Equal(2, regs[8706]);
                Assert.True(map.SetCommandSens(4));
                Assert.Equal(4, regs[8706]);

                Assert.True(map.ResetModeFCiC());                   // leaving the page
                Assert.Equal(0xA0A0, regs[1]);
            });
        }

        [Fact]
        public void Clock_SynchronisedThenReadBack()
        {
            // Sunday is expected in the weekday register as 1, and the three-hour zone as 180
            // minutes.
            var when = new DateTime(2026, 3, 8, 14, 5, 9, 120);    // a Sunday
            var zone = TimeZoneInfo.CreateCustomTimeZone("UTC+3", TimeSpan.FromHours(3), "UTC+3", "UTC+3");
            link.Job(map =>
            {
                Assert.True(map.SynchTime(when, zone));
                // Registers 264 to 272 hold milliseconds, seconds, minutes, hours, weekday, day,
                // month, year and zone offset.
                Assert.Equal(new ushort[] { 120, 9, 5, 14, 1, 8, 3, 2026, 180 }, link.Device.Registers.Skip(264).Take(9));
                // Reading back is expected to give the written wall-clock time, with the offset
                // not applied.
                Assert.Equal(when, map.GetDateTime());
            });
        }

        [Fact]
        public void NoAnswer_GivesEmptyValues_WithoutThrowing()
        {
            link.Job(map =>
            {
                link.Device.Address = 9;
                try
                {
                    Assert.True(map.GetDateTime().Year < 2000);         // the pages treat it as no answer
                    Assert.Equal("", map.GetVersionPO());
                    Assert.Equal(0, map.GetSerialNum());
                    Assert.Null(map.GetCountSensors());
                    Assert.Null(map.GetIsFCiC());
                    Assert.Null(map.GetBasaChanelData(1));
                    Assert.Null(map.GetChanelData(3, 1));
                    Assert.Null(map.OpenFile(0, "/FIRMWARE/imt_fw_arctium_esp32_1.0.0.img"));
                }
                finally
                {
                    // Restored in finally so that a failed assertion cannot leave the shared
                    // fixture unanswering for the next test.
                    link.Device.Address = DeviceLink.Addr;
                }
            });
        }

        private static DateTime Local(long s) => DateTimeOffset.FromUnixTimeSeconds(s).LocalDateTime;
    }
}
