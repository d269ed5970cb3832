/*
 * Lazily created singleton that returns RepeySignDO entries from a static array, usually
 * translating a bfsw binary output signal ID into a kiwi ID through KiwiBosId and using that kiwi
 * value as the array index. It also maps group numbers to display names and turns a signal index
 * into a register offset. Lookups need SignList, KiwiBosId and AllSignForOsc populated first.
 */
using System.Collections.Generic;
using NLog;
namespace ModbusLib.ModbusClient.MemoryMapDevice.Param {
    public partial class RepeySignsDO {
        private const ushort StartAddr = 320;
        public static Dictionary<bfsw_BinaryOutputSignalID, kiwi_BinaryOutputSignalID> KiwiBosId;
        public static bfsw_BinaryOutputSignalID[] ALG_1;
        public static bfsw_BinaryOutputSignalID[] ALG_2;
        public static bfsw_BinaryOutputSignalID[] ALG_3;
        public static bfsw_BinaryOutputSignalID[] ALG_4;
        public static bfsw_BinaryOutputSignalID[] ALG_5;
        public static bfsw_BinaryOutputSignalID[] ALG_6;
        public static bfsw_BinaryOutputSignalID[] ALG_7;
        public static bfsw_BinaryOutputSignalID[] ALG_8;
        public static bfsw_BinaryOutputSignalID[] ALG_9;
        public static List<bfsw_BinaryOutputSignalID[]> ListAlgs;
        public static kiwi_BinarySystemSignalID[] SignBssForMb;
        public static bfsw_BinaryOutputSignalID[] AllSignForOsc;
        protected static RepeySignsDO _model;
        private static RepeySignDO[] SignList;
        public static RepeySignsDO Instance {
            get {
                if (_model == null) {
                    // Built on first access; later calls return the same object.
                    _model = new RepeySignsDO();
                }
                return _model;
            }
        }
        public RepeySignDO[] GetSignList() {
            return SignList;
        }
        public RepeySignDO GetSignList1(int idx) {
            // idx selects a bfsw ID from AllSignForOsc, KiwiBosId maps it to a kiwi ID, and that
            // kiwi value indexes SignList.
            return SignList[(int)KiwiBosId[AllSignForOsc[idx]]];
        }
        public RepeySignDO GetSignList(int idSign) {
            // The integer is cast to the bfsw enum; a value with no KiwiBosId entry throws
            // KeyNotFoundException.
            return SignList[(int)KiwiBosId[(bfsw_BinaryOutputSignalID)idSign]];
        }
        public RepeySignDO GetSignListByKiwi(int idSign) {
            // Indexes directly by kiwi position, with no translation.
            return SignList[idSign];
        }
        public static string GetNameGroup(ushort id) {
            // Ids outside 1 to 9 return the empty string.
            string i = "";
            switch (id) {
                case 1:
                    i = "Контроль напряжения АБ";
                    break;
                case 2:
                    i = "Контроль тока АБ";
                    break;
                case 3:
                    i = "Контроль шкафа и помещения";
                    break;
                case 4:
                    i = "Ускоренный износ";
                    break;
                case 5:
                    i = "Разрушающие элементы";
                    break;
                case 6:
                    i = "Внутреннее КЗ";
                    break;
                case 7:
                    i = "Защита от теплового разгона";
                    break;
                case 8:
                    i = "Сигнализация";
                    break;
                case 9:
                    i = "Балансировка";
                    break;
            }
            return i;
        }
        public static ushort CalcAddr(int sign) {
            int i = sign;
            // Divides by 20, adding one when the remainder is 16 to 19. For example, sign 35 gives
            // 1 + 0 = 1, while sign 36 gives 1 + 1 = 2.
            return (ushort)(i / 20 + (i % 20 >= 16 ? 1 : 0));
        }
    }
}
