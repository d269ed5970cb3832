/*
 * Checks the Iris, Agave and Lutik memory maps against register layouts written straight into the
 * simulated device. The constructor clears all registers. With<T> writes the id at 0x100 and
 * passes the job the map that link.Job produces, failing if it is not of type T. Tests cover
 * device data, bulk and single-setting reads and writes, analog values and coefficients, and flags
 * and outputs that must leave neighbouring registers unchanged. They also cover commands in
 * register 1, file transfer, and what a map returns when the device stops answering: null or zero,
 * with no exception.
 */
using System;
using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using Xunit;

namespace ModbusLib.Tests
{
    /// <summary>
    /// The maps of the other device kinds (Iris 26, Agave 27, Lutik 0), reached through
    /// ModbusClient as the device answering at 0x100 makes them current.
    /// </summary>
    public class OtherDeviceMapsTests : IClassFixture<DeviceLink>
    {
        private readonly DeviceLink link;
        /// <summary>
        /// Expression-bodied, so it always reads the fixture's current array.
        /// </summary>
        private ushort[] Regs => link.Device.Registers;

        public OtherDeviceMapsTests(DeviceLink link)
        {
            this.link = link;
            link.Device.Address = DeviceLink.Addr;
            // Every register is cleared, since earlier tests of this class wrote into the same
            // shared array.
            Array.Clear(link.Device.Registers);
        }

        /// <summary>The device answers with this id at 0x100; the job gets the map that makes current.</summary>
        private void With<T>(ushort id, Action<T> job) where T : MMBaseDevice
        {
            Regs[0x100] = id;
            // Assert.IsType both checks and casts, so a wrong map type fails before the job runs.
            link.Job(map => job(Assert.IsType<T>(map)));
        }

        [Fact]
        public void Iris_DeviceData_GivesIdSerialAddressPortAndRatings()
        {
            // A dword takes two registers: the serial occupies 0x101 and 0x102, and U1n occupies
            // 0x30F and 0x310.
            link.PutDword(0x101, 0x12345678); // serial
            link.PutDword(0x30F, 110000);  // U1n, two registers
            Regs[0x311] = 100;             // U2n
            Regs[0x313] = 5;               // I1n
            Regs[0x316] = 3;               // md
            link.PutBytes(0x105, new byte[] { 0x19, 0x4A, 0x00, 0x07 }); // version 3.2.10, number 7
            With<MMIris>(26, map =>
            {
                // IsType requires exactly IrisDevData, not just a base type.
                var data = Assert.IsType<IrisDevData>(map.GetDeviceData());
                Assert.Equal(26u, data.Id);
                Assert.Equal(0x12345678, data.SerialNum);
                Assert.Equal((uint)DeviceLink.Addr, data.AddrMb);
                Assert.Equal(link.Port, data.PortName);
                Assert.Equal(115200, data.Baudrate);
                // The value at 0x316 comes back as ModeView.
                Assert.Equal((110000u, 100u, 5u, 3u), (data.U1n, data.U2n, data.I1n, data.ModeView));
                Assert.Equal(0x12345678, map.GetSerialNum());
                Assert.Equal("3.2.10.7", map.GetVersionPO());
            });
        }

        [Fact]
        public void Agave_DeviceData_GivesIdSerialAddressPortAndUsbType()
        {
            link.PutDword(0x101, 0x00C0FFEE); // serial
            link.PutDword(0x30F, 2);       // USB type as read through a given port
            Regs[0x316] = 2;               // USB type as the plain fast settings read it
            link.PutBytes(0x105, new byte[] { 0x2A, 0xC5, 0x00, 0x07 }); // version 5.5.5, number 7
            With<MMAgave>(27, map =>
            {
                var data = Assert.IsType<AgaveDevData>(map.GetDeviceData());
                Assert.Equal(27u, data.Id);
                Assert.Equal(0x00C0FFEE, data.SerialNum);
                Assert.Equal((uint)DeviceLink.Addr, data.AddrMb);
                Assert.Equal(link.Port, data.PortName);
                Assert.Equal(2u, data.ModeView);
                // GetFastSettings(true) is indexed by IvaIdUst like the full settings and yields
                // the 2 written at 0x316.
                Assert.Equal(2u, map.GetFastSettings(true)[(int)IvaIdUst.IVA_ID_SET_SYS_UP_usbType]);
                Assert.Equal("5.5.5.7", map.GetVersionPO());
            });
        }

        [Fact]
        public void Lutik_IsReached_AndGivesItsInfoAndClock()
        {
            link.Device.DeviceInfo = new byte[] { 0x02, 0x78, 0x56, 0x34, 0x12 };
            // The Lutik clock sits at 0x108 in the same field order as the Repey clock.
            new ushort[] { 250, 30, 15, 10, 2, 14, 12, 2026 }.CopyTo(Regs, 0x108); // ms, s, min, h, dow, day, month, year
            With<MMLutik>(0, map =>
            {
                Assert.True(map.checkIsFirmware());
                Assert.Equal(link.Device.DeviceInfo, map.GetDevInfo(new byte[] { 0x02 }));
                Assert.Equal(new DateTime(2026, 12, 14, 10, 15, 30, 250), map.GetDateTime());
                Array.Clear(Regs, 0x108, 8); // clock unset
                // With every clock register zero, GetDateTime returns default(DateTime).
                Assert.Equal(new DateTime(), map.GetDateTime());
            });
        }

        [Fact]
        public void Iris_Settings_ReadInBulk_AndOneAndTwoRegisterSettingsChange()
        {
            Regs[0x300] = 1;               // SYS_RS485
            link.PutDword(0x30F, 110000);  // U1n
            Regs[0x316] = 3;               // md
            link.PutDword(0x380, 70000);   // oscillogram count 1
            Regs[0x3A0] = 17;              // address
            With<MMIris>(26, map =>
            {
                // The bulk read is indexed by IvaIdUst. The two-register settings come back as
                // full 32-bit values, and 70000 is above 65535, so both halves must be joined.
                uint[] all = map.GetSettings();
                Assert.Equal(1u, all[(int)IvaIdUst.IVA_ID_SET_SYS_RS485]);
                Assert.Equal(110000u, all[(int)IvaIdUst.IVA_ID_SET_U1n]);
                Assert.Equal(3u, all[(int)IvaIdUst.IVA_ID_SET_md]);
                Assert.Equal(70000u, all[(int)IvaIdUst.IVA_ID_SET_OSC_COUNT_1]);
                Assert.Equal(17u, all[(int)IvaIdUst.IVA_ID_SET_address]);

                // md occupies one register.
                Assert.True(map.SetUst((int)IvaIdUst.IVA_ID_SET_md, 4));
                Assert.Equal(4u, map.GetUst(IvaIdUst.IVA_ID_SET_md));
                // OSC_COUNT_2 spans two registers, and 80000 reads back only if both halves were
                // written.
                Assert.True(map.SetUst((int)IvaIdUst.IVA_ID_SET_OSC_COUNT_2, 80000));
                Assert.Equal(80000u, map.GetSettings()[(int)IvaIdUst.IVA_ID_SET_OSC_COUNT_2]);

                Assert.True(map.SetBluetothName("Iris-1"));
                Assert.Equal("Iris-1", map.GetBluetothName());
            });
        }

        [Fact]
        public void Agave_Settings_ReadInBulk_AndOneAndTwoRegisterSettingsChange()
        {
            Regs[0x300] = 1;               // SYS_RS485
            Regs[0x30C] = 1;               // journal max count
            Regs[0x339] = 17;              // address
            link.PutDword(0x360, 5000);    // warning delay
            link.PutDword(0x364, 6000);    // warning return
            With<MMAgave>(27, map =>
            {
                // The Agave layout differs from the Iris one: the same address setting sits at
                // 0x339 here and at 0x3A0 there.
                uint[] all = map.GetSettings(true);
                Assert.Equal(1u, all[(int)IvaIdUst.IVA_ID_SET_SYS_RS485]);
                Assert.Equal(1u, all[(int)IvaIdUst.AVE_ID_SET_SYS_jounalMaxCount]);
                Assert.Equal(17u, all[(int)IvaIdUst.IVA_ID_SET_address]);
                Assert.Equal(5000u, all[(int)IvaIdUst.AVE_ID_SET_warrningDelay]);
                Assert.Equal(6000u, all[(int)IvaIdUst.AVE_ID_SET_warrningReturn]);

                // 1200 fits one register, while 70000 for alertDelay needs two.
                Assert.True(map.SetUst((int)IvaIdUst.AVE_ID_SET_materlalDistance, 1200));
                Assert.Equal(1200u, map.GetUst(IvaIdUst.AVE_ID_SET_materlalDistance));
                Assert.True(map.SetUst((int)IvaIdUst.AVE_ID_SET_alertDelay, 70000));
                Assert.Equal(70000u, map.GetSettings(true)[(int)IvaIdUst.AVE_ID_SET_alertDelay]);

                Assert.True(map.SetBluetothName("Agave-1"));
                map.GetSettings(true);
                // The name written above is still returned after the extra bulk settings read.
                Assert.Equal("Agave-1", map.GetBluetothName());
            });
        }

        [Fact]
        public void Lutik_LinkSettings_AreReadAndWritten()
        {
            link.Device.Rs485Params = new byte[] { 0x01, 0x05, 0x00, 0x01 };
            With<MMLutik>(0, map =>
            {
                Assert.Equal(link.Device.Rs485Params, map.GetSettingsRs485());
                var changed = new byte[] { 0x07, 0x03, 0x02, 0x01 };
                Assert.NotNull(map.SetSettingsRs485Usb(changed));
                // The bytes written with SetSettingsRs485Usb come back from GetSettingsUsb.
                Assert.Equal(changed, map.GetSettingsUsb());
            });
        }

        [Fact]
        public void Iris_AnalogValues_AndCoefficientRoundTrip()
        {
            link.PutFloats(0x700, 57.7f);  // secondary 0
            // Floats are two registers apart, so Iris secondary 54 starts at 0x700 + 108. The
            // primary values start at 0x680, and the frequency sits at 0x68C.
            link.PutFloats(0x700 + 2 * 54, -1.5f); // secondary 54
            link.PutFloats(0x680, 10500f); // primary 0
            link.PutFloats(0x68C, 50.02f); // primary frequency
            With<MMIris>(26, map =>
            {
                float[] sec = map.GetAOSSecondary();
                Assert.Equal((57.7f, -1.5f), (sec[0], sec[54]));
                Assert.Equal(10500f, map.GetAOSPrimary()[0]);
                Assert.Equal(50.02f, map.GetAOSFreqPrimary());

                Assert.True(map.SetKoef(2, 1.25f));
                Assert.Equal(1.25f, map.GetKoef(2));
                // The coefficient written for channel 2 appears both through GetKoef and as
                // OffsetAdc of that channel's settings.
                Assert.Equal(1.25f, map.GetAdcChanelSetting(2).OffsetAdc);
            });
        }

        [Fact]
        public void Agave_AnalogValues_AndCoefficientRoundTrip()
        {
            link.PutFloats(0x700, 21.5f);  // secondary 0
            // The Agave secondary and primary floats share the Iris base addresses, so index 2
            // sits four registers in.
            link.PutFloats(0x704, 23.25f); // secondary 2
            link.PutFloats(0x680, 121.5f); // primary 0
            link.PutFloats(0x684, 123.25f); // primary 2
            With<MMAgave>(27, map =>
            {
                float[] sec = map.GetAOSSecondary();
                Assert.Equal((21.5f, 23.25f), (sec[0], sec[2]));
                float[] prim = map.GetAOSPrimary();
                Assert.Equal((121.5f, 123.25f), (prim[0], prim[2]));

                Assert.True(map.SetKoef(1, 0.875f));
                Assert.Equal(0.875f, map.GetKoef(1));
            });
        }

        [Fact]
        public void Agave_FlagsSnapshotCommandsAndCalibrationFile()
        {
            Regs[901] = 0x1234;            // the registers after the flag registers 900 and 896
            Regs[897] = 0x5678;
            link.Device.Files["/s/calib"] = new byte[] { 1, 2, 3 };
            string path = System.IO.Path.GetTempFileName();
            With<MMAgave>(27, map =>
            {
                map.SetPoFlags(new[] { true }, new[] { true });
                map.SetOscPoFlags(new[] { true }, new[] { true });
                // Only flag 0 is edited and set, so register 900 becomes 1 while 901 keeps 0x1234.
                // The oscillogram flags at 896 and 897 behave the same way.
                Assert.Equal(new ushort[] { 1, 0x1234 }, Regs[900..902]);
                Assert.Equal(new ushort[] { 1, 0x5678 }, Regs[896..898]);

                Assert.True(map.SaveCurrTermoSnapshot());
                // Each snapshot command is a single value written to register 1: 1 to save and 6
                // to erase.
                Assert.Equal(1, Regs[1]);
                Assert.True(map.EraseAllTermoSnapshot());
                Assert.Equal(6, Regs[1]);

                var file = new System.IO.FileStream(path, System.IO.FileMode.Create);
                // The stream is passed by ref and receives the device file's bytes. It is disposed
                // before the temp file is read back.
                Assert.True(map.GetFileCalib(ref file));
                file.Dispose();
                Assert.Equal(link.Device.Files["/s/calib"], System.IO.File.ReadAllBytes(path));
                // The descriptor ids are assumed to rise by one with each open, so next.id - 1 is
                // the one the download used.
                var next = map.OpenFileInf(0x02, "/s/calib");
                Assert.Null(map.CloseFile((byte)(next.id - 1))); // the download's descriptor is closed already
                Assert.NotNull(map.CloseFile(next.id));
            });
            // The temp file is removed after the job ends, outside the With call.
            System.IO.File.Delete(path);
        }

        [Fact]
        public void Agave_NoAnswer_GivesZeroSerial_AndThrowsNothing()
        {
            With<MMAgave>(27, map =>
            {
                link.Device.Address = 7;
                // Without a reply the serial number reads as 0 rather than throwing.
                Assert.Equal(0, map.GetSerialNum());
            });
        }

        [Fact]
        public void Lutik_AnalogValues_AndCoefficientRoundTrip()
        {
            // Lutik floats are four registers apart: primary 3 starts at 0x21C + 12, and secondary
            // 11 at 0x260 + 44.
            link.PutFloats(0x21C + 4 * 3, 4.5f); // primary 3
            link.PutFloats(0x260, 57.7f);  // secondary 0
            link.PutFloats(0x260 + 4 * 11, -2.25f); // secondary 11
            With<MMLutik>(0, map =>
            {
                Assert.Equal(4.5f, map.GetAOSAdc()[3]);
                float[] sec = map.GetAOSSecondary();
                Assert.Equal((57.7f, -2.25f), (sec[0], sec[11]));

                Assert.True(map.SetKoef(1, 2.5f));
                Assert.True(map.SetKoefGarmonic(1, 0.75f));
                var setting = map.GetAdcChanelSetting(1);
                // SetKoef fills OffsetAdc and SetKoefGarmonic fills Ku1 of the same channel's
                // settings.
                Assert.Equal((2.5f, 0.75f), (setting.OffsetAdc, setting.Ku1));
                Assert.Equal(0.75f, map.GetKoefGarmonic(1));
            });
        }

        [Fact]
        public void Lutik_Outputs_SetOneKeepsTheOthers_AndReadBack()
        {
            // 0x0004 is bit 2 alone.
            Regs[0x134] = 0x0004;          // output 2 on
            With<MMLutik>(0, map =>
            {
                map.SetDo(0, true);
                // Setting output 0 ORs in bit 0 and keeps bit 2, so 0x0004 becomes 0x0005.
                Assert.Equal((ushort)0x0005, Regs[0x134]);
                Assert.Equal(new[] { 0, 2 }, DeviceLink.On(map.GetDO()));
                map.SetDo(2, false);
                // After output 2 is cleared, both GetDO and GetBOS report only output 0.
                Assert.Equal(new[] { 0 }, DeviceLink.On(map.GetDO()));
                Assert.Equal(new[] { 0 }, DeviceLink.On(map.GetBOS()));
            });
        }

        [Fact]
        public void Lutik_NoAnswer_GivesNull_AndThrowsNothing()
        {
            With<MMLutik>(0, map =>
            {
                link.Device.Address = 7;
                Assert.Null(map.GetDO());
                Assert.Null(map.GetBOS());
                Assert.Null(map.GetDiods());
                Assert.Null(map.GetBIS());
                Assert.Null(map.GetAdcChanelData(0));
                Assert.Null(map.GetAdcChanelSetting(0));
                // Every read gives null, and the configuration write reports false.
                Assert.False(map.SetFileConfiguration(new byte[] { 1, 2, 3 }));
            });
        }

        [Fact]
        public void Iris_NoAnswer_GivesNull_AndThrowsNothing()
        {
            With<MMIris>(26, map =>
            {
                link.Device.Address = 7;
                Assert.Null(map.GetSettings());
                Assert.Null(map.GetAOSSecondary());
                Assert.Null(map.GetDeviceData());
                Assert.Null(map.GetBOS());
                Assert.Null(map.GetDiods());
                Assert.Null(map.GetBIS());
                Assert.Null(map.GetAdcChanelData(0));
                Assert.Equal(0, map.GetSerialNum());
            });
        }

        [Fact]
        public void Iris_PoFlags_ChangeOnlyTheirRegister()
        {
            // 0x20 is flag 5 alone. The neighbours 0x385 and 0x381 must keep their values.
            Regs[0x384] = 0x20;            // flag 5 set
            Regs[0x385] = 0x1234;
            Regs[0x381] = 0x5678;
            With<MMIris>(26, map =>
            {
                var edit = new[] { true, false, false, false, false, true };
                var val = new[] { true, false, false, false, false, false };
                // edit marks flags 0 and 5, and val sets 0 and clears 5, so 0x20 becomes 1. The
                // oscillogram register 0x380 starts at 0 and also becomes 1.
                map.SetPoFlags(edit, val);
                map.SetOscPoFlags(edit, val);
                Assert.Equal(new ushort[] { 1, 0x1234 }, Regs[0x384..0x386]);
                Assert.Equal(new ushort[] { 1, 0x5678 }, Regs[0x380..0x382]);
            });
        }
    }
}
