/*
 * Tests the Modbus request layer against the simulated device held by the shared DeviceLink
 * fixture. Each test opens a transport from the fixture and builds a Modbus object on it. It then
 * steers the device through its public fields (address, CRC corruption, registers, device info,
 * file tables) and checks what SendRequest, the function-65 calls and the file calls return. The
 * transport is disconnected in a finally block, so a failing assertion does not leave it open for
 * the next test.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IrisTransport;
using Modbus;
using Xunit;

namespace ModbusLib.Tests
{
    public class LinkTests : IClassFixture<DeviceLink>
    {
        private readonly DeviceLink link;

        public LinkTests(DeviceLink link)
        {
            this.link = link;
            // xUnit builds a new test class for each test but passes the same fixture every time,
            // so the device address is reset here in case an earlier test changed it.
            link.Device.Address = DeviceLink.Addr;
        }

        [Fact]
        public void ReplyWithBrokenCrc_IsRefused()
        {
            ITransport transport = link.Open();
            try
            {
                var modbus = new global::Modbus.Modbus(transport, DeviceLink.Addr);
                // The corrupted reply makes the first read return null. The flag covers only one
                // reply: the identical second read succeeds.
                link.Device.CorruptNextCrc = true;
                Assert.Null(modbus.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1, null, 300, 1));
                Assert.NotNull(modbus.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1, null, 300, 1));
            }
            finally
            {
                transport.Disconnect();
            }
        }

        [Fact]
        public void InputRegisters_LongWrites_AndReadsWithARefusedBlock()
        {
            ITransport transport = link.Open();
            try
            {
                var modbus = new global::Modbus.Modbus(transport, DeviceLink.Addr);
                // The payload comes back as raw reply bytes, with each register's high byte first.
                Assert.Equal(new byte[] { 0xA0, 0x00 }, modbus.SendRequest(MB_Functions.MB_READ_INPUT_REGISTERS, 0x100, 1, null, 300, 1));
                ushort[] values = Enumerable.Range(1, 120).Select(i => (ushort)i).ToArray();
                Assert.NotNull(modbus.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 0x3000, 120, values, 300, 1));
                // This compares against the device's own register array rather than the wire, so
                // it checks the write on its own.
                Assert.Equal(values, link.Device.Registers.Skip(0x3000).Take(120));
                // the device refuses the second block (past register 65535): the read fails as a whole
                Assert.Null(modbus.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 65400, 160, null, 300, 1));
            }
            finally
            {
                transport.Disconnect();
            }
        }

        [Fact]
        public void Function65_LongReplyOnTheGivenPort_AndAfterAPortClosedMidRequest()
        {
            ITransport transport = link.Open();
            try
            {
                // 300 bytes is more than one Modbus RTU frame of at most 256 bytes can hold, so
                // the reply cannot fit in a single frame.
                link.Device.DeviceInfo = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
                var modbus = new global::Modbus.Modbus();   // no stored port: the one passed in is used
                // The port is passed by ref; the same variable is then stored in the second Modbus
                // object below.
                Assert.Equal(link.Device.DeviceInfo, modbus.SendRequestToPort_fun65(ref transport, DeviceLink.Addr, MB_Functions.MB_USER_FUNCTION_65, 0xFE, 0));

                // the port is closed while waiting for a silent device; the next request still goes out
                modbus = new global::Modbus.Modbus(transport, DeviceLink.Addr);
                // With a different device address nothing answers, so the request below is still
                // waiting when the task disconnects 200 ms in.
                link.Device.Address = 99;
                var close = Task.Run(() => { Thread.Sleep(200); transport.Disconnect(); });
                // Record.Exception absorbs whatever the interrupted request throws; only the
                // behaviour after reconnecting is asserted.
                Record.Exception(() => modbus.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, 0xFE, 0, null, 2000, 1));
                close.Wait();
                link.Device.Address = DeviceLink.Addr;
                transport.Connect();
                // The same transport is reconnected, and the next request must finish within 5000
                // ms, so the object is not left stuck by the interrupted call.
                Assert.True(Task.Run(() => modbus.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, 0xFE, 0)).Wait(5000));
            }
            finally
            {
                transport.Disconnect();
            }
        }

        [Fact]
        public void OpenedFile_CarriesItsCreationTime()
        {
            var created = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
            link.Device.Files["/PRJ/project.bin"] = new byte[10];
            // The device stores the creation time as Unix milliseconds of a local time.
            // OpenFileInf must turn it back into an equal local DateTime.
            link.Device.FileTimes["/PRJ/project.bin"] = (ulong)new DateTimeOffset(created).ToUnixTimeMilliseconds();
            link.Job(map => Assert.Equal(created, map.OpenFileInf(0x02, "/PRJ/project.bin").dateTimeFile));
        }
    }
}
