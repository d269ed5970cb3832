/*
 * Tests the ModbusClient search and connect paths against the fixture's simulated device. The
 * device reports 0xA000 at register 0x100, which the client turns into an MMRepey memory map. Both
 * the device's own Modbus address and an address nobody answers on are probed.
 */
using System;
using IrisTransport;
using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using Xunit;
using Client = Modbus.ModbusClient.ModbusClient;

namespace ModbusLib.Tests
{
    public class ModbusClientTests : IClassFixture<DeviceLink>
    {
        private readonly DeviceLink link;

        public ModbusClientTests(DeviceLink link)
        {
            this.link = link;
            link.Device.Address = DeviceLink.Addr;
            // 0xA000 at 0x100 is read back as DevData.Id and is the value that leads to MMRepey.
            link.Device.Registers[0x100] = 0xA000;
        }

        [Fact]
        public void SearchProbe_FindsTheDevice_FreesThePort_AndMissesOtherAddresses()
        {
            link.Device.Registers[284] = 4321;
            var client = new Client();
            // The probe runs twice on the same port name. The second success shows the first probe
            // released the port.
            for (int i = 0; i < 2; i++)
            {
                DevData dev = client.CheckDeviceAndGetData(link.Port, DeviceLink.Addr, 115200, 1, 0);
                Assert.NotNull(dev);
                Assert.Equal(0xA000u, dev.Id);
                Assert.Equal(4321, dev.SerialNum);
                Assert.Equal((uint)DeviceLink.Addr, dev.AddrMb);
                Assert.Equal(link.Port, dev.PortName);
            }
            // Address 5 gets no reply, so the probe returns null instead of a DevData.
            Assert.Null(client.CheckDeviceAndGetData(link.Port, 5, 115200, 1, 0));
        }

        [Fact]
        public void Connect_MakesRepeyCurrent_AndReadsTheClock()
        {
            ushort[] clock = { 250, 30, 15, 10, 2, 14, 12, 2026 }; // ms, s, min, h, dow, day, month, year
            // Registers 264 to 271 hold the clock that GetDateTime reads. The expected DateTime
            // uses every register except the day of week.
            clock.CopyTo(link.Device.Registers, 264);
            var client = new Client();
            ITransport transport = Client.GetTrasport(link.Port, 115200, 1, 0);
            try
            {
                Assert.False(client.CheckDevice(5, ref transport));
                // A failed check leaves the transport disconnected.
                Assert.False(transport.IsConnected());
                Assert.True(client.CheckDevice(DeviceLink.Addr, ref transport));
                client.SetHandlePort(DeviceLink.Addr, ref transport);
                MMBaseDevice map = client.GetMemMap();
                Assert.IsType<MMRepey>(map);
                // Passing DeviceId.UNKNOWN returns the same map instance that SetHandlePort made
                // current.
                Assert.Same(map, client.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN));
                Assert.Equal(new DateTime(2026, 12, 14, 10, 15, 30, 250), map.GetDateTime());
                Assert.Contains(link.Port, client.current_ConnectionString);
                // The connection string carries the port name and the word "Адрес" directly
                // followed by the address number.
                Assert.Contains("Адрес" + DeviceLink.Addr, client.current_ConnectionString);
            }
            finally
            {
                transport.Disconnect();
            }
        }
    }
}
