/*
 * Holds one signalization journal event: its bit, group and subgroup position, subgroup name,
 * event name, id and battery number, together with the text shown for it.
 */
namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal
{
    public class EventJournalSignalization
    {
        public int NumAkk=0;
        public ushort NumBit;//номер бита
        public ushort NumGroup;//номер группы

        public ushort NumGroupSub=0;//номер подгруппы закладки
        public string GroupSubName;//подгруппа закладки

        public string Name;//наименование события

        public IdEventJournalSignalization idSign;

      

        /// <summary>
        /// An empty GroupSubName gives "АБ: " + Name; any other value, null included, gives "АКМ №"
        /// + Name + ": " + GroupSubName.
        /// </summary>
        public string GetNameForViewSignalization
        {
            get
            {
                if (GroupSubName == "")
                {
                    return "АБ: " + Name;
                }
                else
                {
                    return "АКМ №"+Name + ": "+ GroupSubName;
                }
            }
        }
        

        public EventJournalSignalization()
        {
            
        }
        public EventJournalSignalization(ushort numBit, ushort numGroup, ushort numGroupSub, string groupSubName, string name, int idSign, int numAkk=0)
        {
           
            NumBit = numBit;
            NumGroup = numGroup;
            NumGroupSub = numGroupSub;
            GroupSubName = groupSubName;
            Name = name;
            // The int is cast to the enum without a range check, so any value is accepted.
            this.idSign = (IdEventJournalSignalization)idSign;
            NumAkk = numAkk;
        }
        /// <summary>
        /// Leaves Name null and NumAkk at 0.
        /// </summary>
        public EventJournalSignalization(ushort numBit, ushort numGroup, ushort numGroupSub, string groupSubName, int idSign)
        {
            NumBit = numBit;
            NumGroup = numGroup;
            NumGroupSub = numGroupSub;
            GroupSubName = groupSubName;
            this.idSign = (IdEventJournalSignalization)idSign;
        }

    }

}
