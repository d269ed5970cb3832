using REPEI.Model;
using REPEI.ModelView.Calibration;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace REPEI.View
{
    /// <summary>
    /// Калибровка базовой станции (Uab, Iab) и датчиков (U1, U2, T1, T2) над Calibr_ModelView
    /// </summary>
    public partial class Calibr_View : UserControl
    {
        Calibr_ModelView modelView = null;

        public Calibr_View()
        {
            InitializeComponent();
            modelView = (Calibr_ModelView)this.DataContext;
            modelView.userControl = this;

            // Опрос идет, пока страница видна; при уходе модель сама снимает режим калибровки (ResetModeFCiC)
            modelView.UpdateWhileVisible(this);
        }

        /// <summary>
        /// Включение/выключение режима калибровки, затем чтение его состояния
        /// </summary>
        private void ModeFCiC_Click(object sender, RoutedEventArgs e)
        {
            bool isOn = cb_ModeFCiC.IsChecked == true;
            Task.Run(() =>
            {
                if (isOn)
                    Global.modbusClient.GetMemMap().SetModeFCiC();
                else
                    Global.modbusClient.GetMemMap().ResetModeFCiC();
                var isFCiC = Global.modbusClient.GetMemMap().GetIsFCiC();
                modelView.IsFKiK = isFCiC ?? modelView.IsFKiK;
            });
        }

        // Базовая станция. Коэффициенты K/B пишутся в устройство сразу при правке (Garmonic_Model)

        /// <summary>
        /// Перечитать коэффициенты базовой станции на следующем опросе
        /// </summary>
        private void BasaRead_Click(object sender, RoutedEventArgs e)
        {
            modelView.IsNeedUpdateSettingsBasa = true;
        }

        /// <summary>
        /// Сохранить калибровочную таблицу базовой станции
        /// </summary>
        private void BasaWrite_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() => Global.modbusClient.GetMemMap().SaveTableCalibr());
        }

        /// <summary>
        /// Восстановить заводскую калибровочную таблицу и перечитать коэффициенты
        /// </summary>
        private void BasaFactory_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                Global.modbusClient.GetMemMap().RecoveryFactoryTableCalibr();
                modelView.IsNeedUpdateSettingsBasa = true;
            });
        }

        // Датчики: выбор датчика и команды, которые модель выполняет на следующем опросе

        private void lb_Sensors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalibrSensor_Model sens = lb_Sensors.SelectedItem as CalibrSensor_Model;
            if (sens == null)
                return;
            // Номер в устройстве с нуля, NumSensor - с единицы
            modelView.CurrentSensor = sens.NumSensor - 1;
        }

        private void SetSensCommand(CommandProtocol command)
        {
            if (modelView.CurrentSensor < 0)
                return;
            modelView.CommandData = command;
        }

        private void SensRead_Click(object sender, RoutedEventArgs e)
        {
            SetSensCommand(CommandProtocol.CP_GetParamAndDataCalibr);
        }

        private void SensPut_Click(object sender, RoutedEventArgs e)
        {
            SetSensCommand(CommandProtocol.CP_PutParam);
        }

        private void SensWrite_Click(object sender, RoutedEventArgs e)
        {
            SetSensCommand(CommandProtocol.CP_WriteParams);
        }

        private void SensRecovery_Click(object sender, RoutedEventArgs e)
        {
            SetSensCommand(CommandProtocol.CP_RecoveryLastWrite);
        }

        private void SensFactory_Click(object sender, RoutedEventArgs e)
        {
            SetSensCommand(CommandProtocol.CP_RecoveryFactory);
        }
    }
}
