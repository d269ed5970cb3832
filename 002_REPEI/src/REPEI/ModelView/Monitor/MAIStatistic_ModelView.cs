using System.Threading;
using REPEI.Model;

namespace REPEI.ModelView.Monitor
{
    /// <summary>
    /// Статистика U/T одного аккумулятора на странице аккумулятора (MAIStatistic_VIew):
    /// то же, что MonStatistic_ModelView, для аккумулятора NumAkk (с 1).
    /// </summary>
    class MAIStatistic_ModelView : BaseModelView
    {
        public MAIStatistic_ModelView()
        {
            // Статистика меняется медленно: опрос раз в 10 с, как у MonStatistic_ModelView
            TimeDelaRequesDelay = 10000;
        }

        public AkbStatistic_Model AkbStatistic { get; } = new AkbStatistic_Model(0);

        private int NumAkk_;
        /// <summary>
        /// Номер аккумулятора (с 1); 0 - не выбран
        /// </summary>
        public int NumAkk
        {
            get { return NumAkk_; }
            set { NumAkk_ = value; AkbStatistic.NumAkb = value; NotifyPropertyChanged(); }
        }

        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            int numAkk = NumAkk;
            if (numAkk < 1)
                return true;
            byte[] stat = Global.modbusClient.GetMemMap().GetStatistic(numAkk - 1);
            if (stat == null)
                return false;
            AkbStatistic.SetParamStatistic(numAkk, stat, 0);
            return true;
        }
    }
}
