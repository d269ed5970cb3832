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
            link.Device.Address = DeviceLink.Addr;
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
