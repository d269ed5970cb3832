using NLog;
using IRISNETCore.Interface;
using System.ComponentModel.DataAnnotations;

namespace ModbusLib.ModbusClient.MemoryMapDevice.Param {
    public partial class RepeySignsDO {
        /// <summary>
        /// Parameterless constructor; does no setup of its own.
        /// </summary>
        public RepeySignsDO() {

        }
    }
}
