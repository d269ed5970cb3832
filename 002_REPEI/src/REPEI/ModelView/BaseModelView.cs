/*
 * Base for view models that poll the device on a worker thread. UpdateWhileVisible starts
 * UpdateCurrentModel each time the view appears and cancels it when the view hides. The loop calls
 * UpdateData every TimeDelaRequesDelay ms, and after a failed read it hands over to
 * CheckConnectAndMessage. That method retries the firmware check, asks the user on the UI thread
 * through userControl's Dispatcher and may reopen the serial port. Subclasses override
 * UpdateSettings and UpdateData, and two static flags shared by every instance let only one
 * connection dialog run at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using REPEI.Model;
using REPEI.ModelView;
using IRIS.Controls;
using System.Threading;
using System.Threading.Tasks;
using Modbus.ModbusClient;
using System.IO.Ports;
using IrisTransport;

namespace REPEI.ModelView
{
    public class BaseModelView : Notifier
    {
        /// <summary>
        /// The pause taken after each poll, whether it succeeded or failed.
        /// </summary>
        public int TimeDelaRequesDelay = 100; //ms задержка между запросами

        /// <summary>
        /// Set when a failed read is followed by a restored connection, and cleared by the next
        /// successful read.
        /// </summary>
        public bool IsReconnectDevice = false;

        /// <summary>
        /// Static: true while any instance is inside CheckConnectAndMessage, and other threads wait
        /// on it.
        /// </summary>
        private static bool isCallCheckConnect = false;
        /// <summary>
        /// Static: set when the user leaves for the main page, so that waiting callers return
        /// false; the call that set it resets it on the way out.
        /// </summary>
        private static bool isExitThread = false;
        /// <summary>
        /// Вьюшка
        /// </summary>
        public UserControl userControl { set; get; }

        /// <summary>
        /// Показывать все сигналы (отладочный режим, HKCU\MT\KIWI\debug)
        /// </summary>
        public bool IsViewAllSings => Global.IsDebugFlag;
        


        protected virtual bool UpdateSettings(CancellationToken cancellationToken)
        {
            return true; // возвращаем всегда TRUE потому что ошибки в устанках пока что пофиг и не рвем соединение 
        }

        protected virtual bool UpdateData(CancellationToken cancellationToken)
        {
            DateTime dt = Global.modbusClient.GetMemMap().GetDateTime();
            // A year before 2000 counts as a failed read and sends the loop to
            // CheckConnectAndMessage; only a plausible time reaches Global.SetTimeDevice.
            if (dt.Year >= 2000)
            {
                Global.SetTimeDevice(dt);
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Запуск нового потока обновления данных
        /// </summary>
        public virtual void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            // The base UpdateSettings always returns true, so this branch runs only for overrides
            // that can fail.
            if (this.UpdateSettings(cancellationToken) == false)
            {
                if (Global.IsExit || cancellationToken.IsCancellationRequested || CheckConnectAndMessage(cancellationToken) == false)
                    return;
            }
            while (Global.IsExit == false && cancellationToken.IsCancellationRequested == false)
            {
                if (Global.IsExit == false && cancellationToken.IsCancellationRequested == false && UpdateData(cancellationToken) == true)
                {
                    IsReconnectDevice = false;
                }
                else if(Global.IsExit == false && cancellationToken.IsCancellationRequested == false)
                {
                    // False means the user chose to leave, the port disappeared or the token was
                    // cancelled, and the thread ends.
                    if (CheckConnectAndMessage(cancellationToken) == false)
                        return;
                    // The connection was restored, so this is recorded and polling continues.
                    IsReconnectDevice = true;
                }
                else
                {
                    return;
                }
                System.Threading.Thread.Sleep(TimeDelaRequesDelay);
                // Checked after the sleep, so a view that hides during the pause stops without
                // making another read.
                if (cancellationToken.IsCancellationRequested)
                    return;
            }
        }
        /// <summary>
        /// Опрос устройства, пока представление видно
        /// </summary>
        public void UpdateWhileVisible(UIElement view)
        {
            CancellationTokenSource cancelSource = null;
            // Each time the view becomes visible, a new token source and task are created, and
            // hiding cancels the most recent one; cancelSource is null until the first show, hence
            // the ?.. userControl must be set before polling starts, because the connection
            // dialogs use its Dispatcher.
            view.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    cancelSource = new CancellationTokenSource();
                    CancellationToken token = cancelSource.Token;
                    Task.Run(() => UpdateCurrentModel(token));
                }
                else
                    cancelSource?.Cancel();
            };
        }
        /// <summary>
        /// Обновление данных со вьюшки
        /// </summary>
        public virtual void Preload()
        {

        }

        //    CheckConnectAndMessage возвращает false в двух случаях: 
        //    1. если поток надо завершить нажали крестик окна РЭПЕЙКИ или ушли в другое меню , return false
        //    2. если ответ отсутствует на запрос - диалоговое окно

        public bool CheckConnectAndMessage(CancellationToken cancellationToken)
        {
            if (Global.IsExit)
                return false;
            // Spins without sleeping until the other caller clears isCallCheckConnect, and gives
            // up if that call sent the user to the main page.
            while (isCallCheckConnect)
            {
                if (isExitThread)
                    return false;
            }
            if (isExitThread)
                return false;
            isCallCheckConnect = true;
            bool isExit = false;
            while (isExit == false)
            {
                if (CheckConnect() == true)
                    break;
                String[] portNames = SerialPort.GetPortNames();
                // The active transport is cast to SerialTransport, so any other transport type
                // throws InvalidCastException here.
                String activePortName = ((IrisTransport.SerialTransport)Global.modbusClient.GetMemMap().modbusTransport.SerialPortActive).serialPort.PortName;
                bool isPortListed = false;
                foreach (String item in portNames)
                {
                    if (item == activePortName)
                    {
                        isPortListed = true;
                        break;
                    }
                }
                if (cancellationToken.IsCancellationRequested == true)
                {
                    isCallCheckConnect = false;
                    return false;
                }
                // The system no longer lists the port, so the message is shown and the app returns
                // to the main page without offering to wait.
                if (isPortListed == false)
                {
                    // Dispatcher.Invoke runs the dialog on the UI thread and waits for it, so
                    // isExit is set before the loop condition is tested again.
                    userControl.Dispatcher.Invoke(new ThreadStart(delegate
                    {
                        MessageWindow.ShowDialogMessage((String)System.Windows.Application.Current.Resources["m_strConnectwithDeviceHasBeenLost"], (String)System.Windows.Application.Current.Resources["m_strWarning"]);
                        ((MainWindow)Application.Current.MainWindow).GoToMainPage(true);
                        isExit = true;
                        isExitThread = true;
                    }));
                }
                else
                {
                    userControl.Dispatcher.Invoke(new ThreadStart(delegate
                    {
                        // A true result from the dialog means leave. Otherwise the port is
                        // reopened if it is needed, and the loop tries CheckConnect again.
                        if (MessageWindow.ShowDialogMessageDisconnect((String)System.Windows.Application.Current.Resources["m_strConnectwithDeviceHasBeenLost"], (String)System.Windows.Application.Current.Resources["m_strWarning"]))
                        {
                            ((MainWindow)Application.Current.MainWindow).GoToMainPage(true);
                            isExit = true;
                            isExitThread = true;
                        }
                    }));
                    if (Global.modbusClient.GetMemMap().modbusTransport.SerialPortActive.IsConnected() == false)
                    {
                        SerialPort sp = ((SerialTransport)Global.modbusClient.GetMemMap().modbusTransport.SerialPortActive).serialPort;
                        if (sp != null)
                            Global.modbusClient.SetHandlePort(sp.PortName, (int)Global.modbusClient.GetMemMap().modbusTransport.AddrMb, sp.BaudRate, (int)(sp.StopBits), (int)(sp.Parity));
                    }
                }
            }
            isCallCheckConnect = false;
            isExitThread = false;
            // True only when CheckConnect succeeded, and false when the user left.
            return !isExit;
        }
        private bool CheckConnect()
        {
            // Makes up to three checkIsFirmware attempts with no pause between them; the first
            // success returns true.
            int maxTry = 3; int i = 0;
            while (i < maxTry)
            {
                i++;
                if (Global.modbusClient.GetMemMap().checkIsFirmware() == true)
                    return true;

            }
            return false;
        }


    }
}
