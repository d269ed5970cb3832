using IrisTransport;
using Modbus;
using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using Xunit;

namespace ModbusLib.Tests
{
    public class LinkTests : IClassFixture<DeviceLink>
    {
        private readonly DeviceLink link;

        public LinkTests(DeviceLink link)
        {
            this.link = link;
            link.Device.Address = DeviceLink.Addr;
        }

        [Fact]
        public void GetId_ReadsTheIdentity_AndNullWhenNothingAnswers()
        {
            ITransport transport = link.Open();
            try
            {
                Assert.Equal((ushort)0xA000, MMBaseDevice.GetId(transport, DeviceLink.Addr));
                link.Device.Address = 7;
                Assert.Null(MMBaseDevice.GetId(transport, DeviceLink.Addr));
            }
            finally
            {
                transport.Disconnect();
            }
        }

        [Fact]
        public void GetDeviceData_CarriesIdAddressPortAndSerial()
        {
            link.Device.Registers[284] = 0x5678; // serial, low word first
            link.Device.Registers[285] = 0x1234;
            ITransport transport = link.Open();
            try
            {
                var map = new MMRepey();
                map.modbusTransport.SetSerial(transport, DeviceLink.Addr);
                var data = Assert.IsType<RepeyDevData>(map.GetDeviceData());
                Assert.Equal(0xA000u, data.Id);
                Assert.Equal((uint)DeviceLink.Addr, data.AddrMb);
                Assert.Equal(link.Port, data.PortName);
                Assert.Equal(115200, data.Baudrate);
                Assert.Equal(0x12345678, data.SerialNum);
            }
            finally
            {
                transport.Disconnect();
            }
        }

        [Fact]
        public void ReplyWithBrokenCrc_IsRefused()
        {
            ITransport transport = link.Open();
            try
            {
                var modbus = new global::Modbus.Modbus(transport, DeviceLink.Addr);
                link.Device.CorruptNextCrc = true;
                Assert.Null(modbus.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1, null, 300, 1));
                Assert.NotNull(modbus.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1, null, 300, 1));
            }
            finally
            {
                transport.Disconnect();
            }
        }
    }
}
