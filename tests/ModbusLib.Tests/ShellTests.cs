using System;
using System.Threading;
using Modbus.MemoryMap;
using Xunit;
using DeviceId = Modbus.ModbusClient.DeviceId;

namespace ModbusLib.Tests
{
    /// <summary>
    /// What the main window and the main page ask of the connected device.
    /// </summary>
    public class ShellTests : IClassFixture<DeviceLink>
    {
        private readonly DeviceLink link;

        public ShellTests(DeviceLink link)
        {
            this.link = link;
            link.Device.Address = DeviceLink.Addr;
            link.Device.Registers[0x100] = 0xA000;
        }

        // The main window asks for the map of whatever device is current.
        private T WithDevice<T>(Func<MMBaseDevice, T> job) => link.WithClient(client => job(client.GetMemMap(DeviceId.UNKNOWN)));

        [Fact]
        public void PendingSettings_AreAppliedOnLeavingTheDevicePage()
        {
            // Both registers are cleared first, so the asserts below can only pass if these calls
            // wrote them.
            link.Device.Registers[0x07F4] = 0;
            link.Device.Registers[1] = 0;
            Assert.True(WithDevice(map =>
            {
                bool applied = map.ApplyUst();
                map.ApplyUstsWithoutResponse();
                return applied;
            }));
            Assert.Equal(1, link.Device.Registers[0x07F4]);
            // the command goes out without waiting for the reply
            for (int i = 0; i < 50 && link.Device.Registers[1] != 0x1111; i++)
                Thread.Sleep(20);
            Assert.Equal(0x1111, link.Device.Registers[1]);
        }

        [Fact]
        public void AccessCode_IsWritten_AndTheLevelReadBack()
        {
            link.Device.Registers[512] = 0x0003;
            // A failed SetAccess yields null, which fails this assert just as a wrong level would.
            Assert.Equal((byte)3, WithDevice(map => map.SetAccess(0x80F7) ? map.GetAccess() : null));
            Assert.Equal(0x80F7, link.Device.Registers[513]);
        }

        [Fact]
        public void Id_OfADeviceThatStopsAnswering_IsZero()
        {
            Assert.Equal(0, WithDevice(map =>
            {
                // Moved after connecting, so the client still asks at address 1 and gets no reply.
                link.Device.Address = 99;
                return map.GetId();
            }));
        }
    }
}
