using System.Threading;
using REPEI.Model;

namespace REPEI.ModelView.Monitor
{
    /// <summary>
    /// Статистика выравнивания одного аккумулятора на странице аккумулятора (MAIViravnStatistic):
    /// то же, что MonViravnStatistic_ModelView, для аккумулятора NumAkk (с 1).
    /// </summary>
    class MAIViravnStatistic_ModelView : BaseModelView
    {
        public MAIViravnStatistic_ModelView()
        {
            // Статистика меняется медленно: опрос раз в 10 с, как у MonViravnStatistic_ModelView
            TimeDelaRequesDelay = 10000;
        }

        public AkbViravnStatistic_Model AkbStatistic { get; } = new AkbViravnStatistic_Model(0, null);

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
            byte[] stat = Global.modbusClient.GetMemMap().GetViravnivanieStatistic(numAkk - 1);
            if (stat == null)
                return false;
            AkbStatistic.SetParamsStatistic(numAkk, stat, 0);
            return true;
        }
    }
}
