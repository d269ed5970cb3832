using NLog;
using System.Collections.Generic;

namespace ModbusLib.ModbusClient.MemoryMapDevice.Param {
    public partial class RepeySignsDO {
        /// <summary>
        /// Parameterless constructor; does no setup of its own.
        /// </summary>
        public RepeySignsDO() {

        }

        /// <summary>
        /// Число аккумуляторов в блоке сигналов (бит аккумулятора n = начало блока + n)
        /// </summary>
        private const int COUNT_AKK = 20;

        /// <summary>
        /// Число бит массива системных сигналов (GetBSS)
        /// </summary>
        private const int COUNT_BSS = 72;

        /// <summary>
        /// Блоки сигналов аккумуляторов в порядке возрастания номера бита: начало блока и его имя.
        /// Это все блоки, которые называет вызывающий код.
        /// </summary>
        private static readonly KeyValuePair<bfsw_BinaryOutputSignalID, string>[] Blocks = new KeyValuePair<bfsw_BinaryOutputSignalID, string>[]
        {
            Block(bfsw_BinaryOutputSignalID.SIGN_ALARM_1, nameof(bfsw_BinaryOutputSignalID.SIGN_ALARM_1)),
            Block(bfsw_BinaryOutputSignalID.SIGN_ALARM_2, nameof(bfsw_BinaryOutputSignalID.SIGN_ALARM_2)),
            Block(bfsw_BinaryOutputSignalID.SIGN_ALARM_3, nameof(bfsw_BinaryOutputSignalID.SIGN_ALARM_3)),
            Block(bfsw_BinaryOutputSignalID.SIGN_ALARM_4, nameof(bfsw_BinaryOutputSignalID.SIGN_ALARM_4)),
            Block(bfsw_BinaryOutputSignalID.SIGN_ALARM_5, nameof(bfsw_BinaryOutputSignalID.SIGN_ALARM_5)),
            Block(bfsw_BinaryOutputSignalID.SIGN_WARN_1, nameof(bfsw_BinaryOutputSignalID.SIGN_WARN_1)),
            Block(bfsw_BinaryOutputSignalID.SIGN_WARN_2, nameof(bfsw_BinaryOutputSignalID.SIGN_WARN_2)),
            Block(bfsw_BinaryOutputSignalID.SIGN_WARN_3, nameof(bfsw_BinaryOutputSignalID.SIGN_WARN_3)),
            Block(bfsw_BinaryOutputSignalID.SIGN_WARN_4, nameof(bfsw_BinaryOutputSignalID.SIGN_WARN_4)),
            Block(bfsw_BinaryOutputSignalID.SIGN_WarnT_1, nameof(bfsw_BinaryOutputSignalID.SIGN_WarnT_1)),
            Block(bfsw_BinaryOutputSignalID.SIGN_WarnT_2, nameof(bfsw_BinaryOutputSignalID.SIGN_WarnT_2)),
            Block(bfsw_BinaryOutputSignalID.SIGN_WarnT_3, nameof(bfsw_BinaryOutputSignalID.SIGN_WarnT_3)),
            Block(bfsw_BinaryOutputSignalID.SIGN_WarnT_4, nameof(bfsw_BinaryOutputSignalID.SIGN_WarnT_4)),
            Block(bfsw_BinaryOutputSignalID.SIGN_Z_WARN_BAC, nameof(bfsw_BinaryOutputSignalID.SIGN_Z_WARN_BAC)),
            Block(bfsw_BinaryOutputSignalID.SIGN_Z_ALG_BALANS_ON, nameof(bfsw_BinaryOutputSignalID.SIGN_Z_ALG_BALANS_ON)),
        };

        /// <summary>
        /// Заполнение таблиц сигналов.
        /// Настоящие таблицы прибора (какие биты есть, их номера kiwi, названия, видимость, состав
        /// групп) в коде не приведены, поэтому таблицы построены самым простым образом из
        /// перечислений:
        /// - KiwiBosId / SignList / AllSignForOsc: каждому биту блоков Blocks (20 аккумуляторов)
        ///   подряд присваивается номер kiwi 0..299, SignList[k] - сигнал с этим номером,
        ///   наименование "АКМ №n: имя блока", все сигналы видимы; SignList[KIWI_BOSID_MNEMO_ALARM]
        ///   - мнемо-авария (бита в массиве логических сигналов у неё нет);
        /// - ALG_1..9 (группы меню ДО, см. GetNameGroup): блоки разложены по уставкам, с которыми
        ///   их связывает List.cs (SIGN_ALARM_1..5, SIGN_WarnT_1 - V813, SIGN_WARN_2..4 и
        ///   SIGN_WarnT_2..4 - V814..V816, а V813..V816 - признаки функций 4..7);
        ///   SIGN_WARN_1 отнесён к группе 4 по тому же порядку, SIGN_Z_WARN_BAC - к группе 8
        ///   (он только в списке сигнализации), SIGN_Z_ALG_BALANS_ON - к группе 9.
        ///   Для групп 1..3 (сигналы АБ, шкафа и помещения) код не называет ни одного бита - они пусты;
        /// - SignBssForMb: бит i ответа GetBSS - системный сигнал i (0..71).
        /// Подгруппы (GroupSubName) не используются: в меню ДО пункты подменю берут имя из ресурсов
        /// по имени значения kiwi_BinaryOutputSignalID, а у сигналов аккумуляторов имён нет.
        /// </summary>
        static RepeySignsDO() {
            ALG_1 = new bfsw_BinaryOutputSignalID[0];
            ALG_2 = new bfsw_BinaryOutputSignalID[0];
            ALG_3 = new bfsw_BinaryOutputSignalID[0];
            ALG_4 = BlockSigns(bfsw_BinaryOutputSignalID.SIGN_ALARM_1, bfsw_BinaryOutputSignalID.SIGN_ALARM_2,
                bfsw_BinaryOutputSignalID.SIGN_ALARM_3, bfsw_BinaryOutputSignalID.SIGN_ALARM_4,
                bfsw_BinaryOutputSignalID.SIGN_ALARM_5, bfsw_BinaryOutputSignalID.SIGN_WARN_1,
                bfsw_BinaryOutputSignalID.SIGN_WarnT_1);
            ALG_5 = BlockSigns(bfsw_BinaryOutputSignalID.SIGN_WARN_2, bfsw_BinaryOutputSignalID.SIGN_WarnT_2);
            ALG_6 = BlockSigns(bfsw_BinaryOutputSignalID.SIGN_WARN_3, bfsw_BinaryOutputSignalID.SIGN_WarnT_3);
            ALG_7 = BlockSigns(bfsw_BinaryOutputSignalID.SIGN_WARN_4, bfsw_BinaryOutputSignalID.SIGN_WarnT_4);
            ALG_8 = BlockSigns(bfsw_BinaryOutputSignalID.SIGN_Z_WARN_BAC);
            ALG_9 = BlockSigns(bfsw_BinaryOutputSignalID.SIGN_Z_ALG_BALANS_ON);
            ListAlgs = new List<bfsw_BinaryOutputSignalID[]>() { ALG_1, ALG_2, ALG_3, ALG_4, ALG_5, ALG_6, ALG_7, ALG_8, ALG_9 };

            KiwiBosId = new Dictionary<bfsw_BinaryOutputSignalID, kiwi_BinaryOutputSignalID>();
            SignList = new RepeySignDO[(int)kiwi_BinaryOutputSignalID.KIWI_BOSID_MAX];
            AllSignForOsc = new bfsw_BinaryOutputSignalID[Blocks.Length * COUNT_AKK];
            int kiwi = 0;
            for (int b = 0; b < Blocks.Length; b++)
            {
                for (int n = 0; n < COUNT_AKK; n++)
                {
                    bfsw_BinaryOutputSignalID bfsw = Blocks[b].Key + n;
                    KiwiBosId.Add(bfsw, (kiwi_BinaryOutputSignalID)kiwi);
                    SignList[kiwi] = new RepeySignDO() { Name = "АКМ №" + (n + 1) + ": " + Blocks[b].Value, idSign = (kiwi_BinaryOutputSignalID)kiwi };
                    AllSignForOsc[kiwi] = bfsw;
                    kiwi++;
                }
            }
            // 15 блоков по 20 сигналов заканчиваются перед KIWI_BOSID_MNEMO_ALARM (300)
            SignList[(int)kiwi_BinaryOutputSignalID.KIWI_BOSID_MNEMO_ALARM] = new RepeySignDO() { Name = nameof(kiwi_BinaryOutputSignalID.KIWI_BOSID_MNEMO_ALARM), idSign = kiwi_BinaryOutputSignalID.KIWI_BOSID_MNEMO_ALARM };

            SignBssForMb = new kiwi_BinarySystemSignalID[COUNT_BSS];
            for (int i = 0; i < COUNT_BSS; i++)
            {
                SignBssForMb[i] = (kiwi_BinarySystemSignalID)i;
            }
        }

        private static KeyValuePair<bfsw_BinaryOutputSignalID, string> Block(bfsw_BinaryOutputSignalID start, string name) {
            return new KeyValuePair<bfsw_BinaryOutputSignalID, string>(start, name);
        }

        /// <summary>
        /// Все биты (по аккумуляторам) перечисленных блоков подряд
        /// </summary>
        private static bfsw_BinaryOutputSignalID[] BlockSigns(params bfsw_BinaryOutputSignalID[] starts) {
            bfsw_BinaryOutputSignalID[] res = new bfsw_BinaryOutputSignalID[starts.Length * COUNT_AKK];
            for (int b = 0; b < starts.Length; b++)
            {
                for (int n = 0; n < COUNT_AKK; n++)
                {
                    res[b * COUNT_AKK + n] = starts[b] + n;
                }
            }
            return res;
        }
    }
}
