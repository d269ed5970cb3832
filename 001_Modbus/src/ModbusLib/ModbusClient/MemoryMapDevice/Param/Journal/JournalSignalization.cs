/*
 * Builds a fixed table of signalization journal events once, in the static constructor, and
 * exposes it through a shared instance. Each entry sits at the index equal to its id, so an
 * IdEventJournalSignalization value cast to int finds it through GetSignList. Group 1 fills
 * indexes 96 to 187, and group 2 fills 0 to 91 and 192 to 232. Of the 240 slots, 92 to 95, 188 to
 * 191 and 233 to 239 stay null.
 */
namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal
{
    using System.Collections.Generic;

    public class JournalSignalization
    {
       
        /// <summary>
        /// A static list holding only IJS_AB_GLUBOKIY_RAZRIAD.
        /// </summary>
        public static IdEventJournalSignalization[] ALG_1 = new IdEventJournalSignalization[] {
        IdEventJournalSignalization.IJS_AB_GLUBOKIY_RAZRIAD };


        public static List<IdEventJournalSignalization[]> ListAlgs = new List<IdEventJournalSignalization[]>()
        {
        };

        /// <summary>
        /// Created by the field initializer before the static constructor body runs, so Instance
        /// normally returns this object without building another.
        /// </summary>
        protected static JournalSignalization _model = new JournalSignalization();
        private static EventJournalSignalization[] SignList;

        public static JournalSignalization Instance
        {
            get
            {
                // True only if _model has been set to null, because the field initializer has
                // already created it.
                if (_model == null  && _model==null)
                {
                    _model = new JournalSignalization();
                }
                return _model;
            }
        }

        /// <summary>
        /// Returns the shared array itself, so a change made by one caller is seen by every other
        /// caller.
        /// </summary>
        public EventJournalSignalization[] GetSignList()
        {
            return SignList;
        }

        public EventJournalSignalization GetSignList(int idSign)
        {
            // An id outside 0 to 239 throws IndexOutOfRangeException, and an unfilled slot returns
            // null.
            return SignList[idSign];
        }
       
        
        /// <summary>
        /// Runs once, before the class is first used, and fills SignList by writing each entry at
        /// the index it also receives as its id.
        /// </summary>
        static JournalSignalization()
        {
            ushort groupSignalization = 1;

            // 20 * 12 = 240 slots.
            SignList = new EventJournalSignalization[20 * 12];
            int s = (96);
            //ushort group; ushort sub
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ глубокий разряд", s);
            s = 97;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ высокое напряжение", s);
            s = 98;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ высокие пульсации U", s);
            s = 99;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ нарушение термокомпенсации", s);
            s = 100;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ высокий ток заряда", s);
            s = 101;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ низкий ток заряда", s);
            s = 102;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ высокие пульсации I", s);
            s = 103;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Tшкаф низкая", s);
            s = 104;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Tшкаф высокая 1 ст.", s);
            s = 105;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Tшкаф высокая 2 ст.", s);
            s = 106;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Tпомещ низкая", s);
            s = 107;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Tпомещ высокая", s);

            // Per-battery events: x runs from 0 to 19, and battery number x + 1 is stored as both
            // Name and NumAkk. This block alone uses subgroup 1; every later block uses subgroup
            // 2.
            for (int x = 0; x < 20; x++)
            {
                s = 108 + x;
                // Example: battery 5 lands at s = 112, with NumBit 112 % 20 % 16 = 12, and shows
                // as "АКМ №5: " followed by the subgroup name.
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 1, "Ускоренный износ аккумулятора", (x + 1).ToString(), s, (x + 1));
            }

            for (int x = 0; x < 20; x++)
            {
                s = 128 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "Деградация аккумулятора", (x + 1).ToString(), s, (x + 1));
            }
            for (int x = 0; x < 20; x++)
            {
                s = 148 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "КЗ аккумулятора", (x + 1).ToString(), s, (x + 1));
            }
            for (int x = 0; x < 20; x++)
            {
                s = 168 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "Тепловой разгон аккумулятора", (x + 1).ToString(), s, (x + 1));
            }

            //второй
            groupSignalization = 2;
            // Group 2 places its fixed events at indexes 0 to 11, below the group 1 range.
            s = 0;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Глубокий разряд АБ", s);
            s = 1;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Высокое напряжение на АБ", s);
            s = 2;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Пульсации напряжения на АБ", s);
            s = 3;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ: отсутствие термокомпенсации", s);
            s = 4;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ: высокий ток заряда", s);
            s = 5;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ: низкий ток заряда", s);
            s = 6;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "АБ: высокие пульсации I", s);
            s = 7;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Шкаф: низкая температура", s);
            s = 8;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Шкаф: высокая температура 1 ст.", s);
            s = 9;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Шкаф: высокая температура 2 ст.", s);
            s = 10;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Помещение: низкая температура", s);
            s = 11;
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "Помещение: высокая температура", s);

            for (int x = 0; x < 20; x++)
            {
                s = 12 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "Ускоренный износ аккумулятора", (x + 1).ToString(), s, (x + 1));
            }

            for (int x = 0; x < 20; x++)
            {
                s = 32 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "Деградация аккумулятора", (x + 1).ToString(), s, (x + 1));
            }
            for (int x = 0; x < 20; x++)
            {
                s = 52 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "Внутреннее КЗ в аккумуляторе", (x + 1).ToString(), s, (x + 1));
            }
            for (int x = 0; x < 20; x++)
            {
                s = 72 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "Тепловой разгон аккумулятора", (x + 1).ToString(), s, (x + 1));
            }

            groupSignalization = 2;
            // Indexes 192 to 231 continue group 2 beyond the end of the group 1 range.
            for (int x = 0; x < 20; x++)
            {
                s = 192 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "Потеря связи с датчиком аккумулятора", (x + 1).ToString(), s, (x + 1));
            }
            for (int x = 0; x < 20; x++)
            {
                s = 212 + x;
                SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 2, "Неисправность аккумулятора", (x + 1).ToString(), s, (x + 1));
            }

            s = 232;
            // Index 232 is the last filled slot.
            SignList[s] = new EventJournalSignalization((ushort)(s % 20 % 16), groupSignalization, 0, "", "РЕПЕЙ: неисправность", s);
        }

        /// <summary>
        /// Creates no entries; the table belongs to the class rather than to the instance.
        /// </summary>
        public JournalSignalization()
        {
        }
       
    }
}
