/*
 * Start page that finds measuring devices on serial ports and connects to the one the user picks.
 * The constructor loads the last search settings from the registry into the controls. It starts a
 * WMI watcher that refreshes the port list and restarts the search whenever a device change event
 * arrives, then starts the first search itself. FindDevices runs on a thread-pool thread through
 * an async delegate call. It reads control values and updates the page only through
 * Dispatcher.Invoke, and it probes every port at every Modbus address from 1 up to the chosen
 * count. IsStopFindDevice is shared between the UI thread and that thread: true means idle or
 * asked to stop, and StartFindDevice only begins a search when it is true. ConnectDevice stops the
 * search and the watcher before opening a device, and StartMaintPage restarts both.
 */
using System;
using System.IO.Ports;
using System.Management;
using System.Management.Instrumentation;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Microsoft.Win32;
using NLog;
using IrisTransport;
using Modbus.ModbusClient;
using Modbus.MemoryMap;
using REPEI.ModelView;
using REPEI.Controls;

namespace REPEI
{
    public partial class MainView : Page
    {
        /// <summary>
        /// Returns the shared _model, constructing a new MainView only when the field is null. The
        /// static initializer below normally sets it first.
        /// </summary>
        public static MainView Instance
        {
            get
            {
                if (_model == null)
                {
                    if (_model != null) return _model;
                    _model = new MainView();
                }
                return _model;
            }
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private delegate void DelegateFindDev();

        /// <summary>
        /// Wraps FindDevices so StartFindDevice can run it on a thread-pool thread with BeginInvoke
        /// and keep the UI responsive.
        /// </summary>
        private DelegateFindDev delegateFindDev;

        private AutoResetEvent mutex = new AutoResetEvent(true);

        /// <summary>
        /// Модель главного окна для Page
        /// </summary>
        protected static MainView _model = new MainView();

        /// <summary>
        /// Флаг начала поиска устройств по СОМ  портам
        /// </summary>
        private bool IsStopFindDevice = true;

        /// <summary>
        /// Paге модель для главного окна и конфигурирования
        /// </summary>
        MainModelView mainPageModelView;

        /// <summary>
        /// Search settings live under
        /// HKEY_CURRENT_USER\Software\&lt;ManufacturerName&gt;\&lt;ProductName&gt;.
        /// </summary>
        private const string ManufacturerName = "Микропроцессорные технологии";
        private const string ProductName = "Репей";

        /// <summary>
        /// GetDataReg opens this pair directly under HKEY_CURRENT_USER, not under Software, and
        /// reads only its "debug" value.
        /// </summary>
        private const string ManufacturerNameForKiwi = "MT";
        private const string ProductNameForKiwi = "KIWI";

        /// <summary>
        /// IdxSpeed, Parity and StopBit store combo box SelectedIndex values, not the rates or bit
        /// counts. CountMb stores the highest Modbus address to probe.
        /// </summary>
        private const string BaudRateKeyName = "IdxSpeed";
        private const string ModbusAddressKeyName = "CountMb";
        private const string ParityKeyName = "Parity";
        private const string StopBitsKeyName = "StopBit";

        /// <summary>
        /// WMI raises its events on a non-UI thread, which is why CheckForNewPorts goes through the
        /// Dispatcher.
        /// </summary>
        ManagementEventWatcher _watcher; // Набдюдатель за портами



        public MainView()
        {
            InitializeComponent();

            // Must run after InitializeComponent because it writes the loaded values straight into
            // the controls.
            GetDataReg();
            // Инициализация нужных делегатов
            delegateFindDev = new DelegateFindDev(FindDevices);

            //Установка модели в DataContext
            mainPageModelView = DataContext as MainModelView;
            // The model calls this when it needs the user to log in. The delegate returns whether
            // access was granted.
            mainPageModelView.EventAuthorization = NewEvetsAuthorization;
            mainPageModelView.isAutoFindMode = true;
            
            // Подписываемся на события изменения комп соединения

            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent");
            _watcher = new ManagementEventWatcher(query);
            _watcher.EventArrived += (s, eventArgs) => CheckForNewPorts(eventArgs);


            _watcher.Start(); // Запускаем наблюдение за событиями с USB

            // IsStopFindDevice starts as true, so this starts a search as soon as the page is
            // built.
            StartFindDevice();
            UpdateListComPorts();
        }

        public void StartMaintPage()
        {
            // Возврат со страницы устройства: снова следим за портами и ищем устройства,
            // остановленные в ConnectDevice.
            _watcher.Start();
            StartFindDevice();
        }
        
        /// <summary>
        /// Делегат запроса на авторизацию RMT
        /// </summary>
        public bool NewEvetsAuthorization()
        {
            // Stays true unless the access check below fails. Dispatcher.Invoke is synchronous, so
            // res is final before it is returned even when called from another thread.
            bool res = true;
            Dispatcher.Invoke(() =>
            {
                AuthorizationWindow.ShowDialogAuthorization();
                // After the dialog, an access level of 0 or less means refusal. Level 0 also sets
                // IsWriteUst, so a level of 0 returns false with IsWriteUst true, while level 2
                // returns true and leaves IsWriteUst unchanged.
                if (!(Global.modbusClient.GetMemMap().GetAccess() > 0))
                {

                    res = false;
                }
                if (Global.modbusClient.GetMemMap().GetAccess() == 0)
                {
                    mainPageModelView.IsWriteUst = true;
                }
            });

            return res;
        }

        public void UpdateListComPorts()
        {
            string[] registeredComPorts = SerialPort.GetPortNames();
            // With no ports found, the combo box keeps its previous items and enabled state.
            if (registeredComPorts.Length > 0)
            {
                //Я не смог найти как изменить ItemsSource у ComboBox по этому использую добавление в него вручную
                CB_ComPort.Items.Clear();
                foreach (var comPort in registeredComPorts)
                {
                    CB_ComPort.Items.Add(comPort);
                }

                CB_ComPort.IsEnabled = true;
            }

        }

        private void CheckForNewPorts(EventArrivedEventArgs args)
        {
            // Runs on the UI thread for any device change event, USB or not. The 100 ms Sleep
            // blocks the UI thread. StartFindDevice does nothing if a search is already running.
            this.Dispatcher.Invoke(() =>
            {
                UpdateListComPorts();
                Thread.Sleep(100);
                StartFindDevice();
            });

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        ///Событие клика по кнопке Найти устройства
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking the toggle only raises the stop flag. FindDevices tests it between
            // probes, so a probe already in progress finishes before the search ends.
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == false)
            {
                IsStopFindDevice = true;
                return;
            }
            StartFindDevice();

        }

        private void StartFindDevice()
        {
            // Guards against a second concurrent search. FindDevices sets the flag back to true,
            // on the UI thread, once it finishes.
            if (IsStopFindDevice == false)
            {
                return;
            }
            IsStopFindDevice = false;
            FindDevice.IsChecked = true;
            FindDeviceLarge.IsChecked = true;
            waitPoisk.Visibility = Visibility.Visible;

            // Runs FindDevices asynchronously and discards the result, so exceptions thrown inside
            // the search are never observed here.
            delegateFindDev.BeginInvoke(null, null);

        }
        public void ClearListDevices()
        {
            mainPageModelView.Clear();
        }


        /// <summary>
        /// Поиск устройств 
        /// </summary>
        private void FindDevices()
        {
            Logger.Info("Начата процедура поиска");

            // The port list is taken once per pass. Ports that appear mid-search are not probed
            // until a later search, because StartFindDevice ignores requests while one is running.
            string[] registeredComPorts = SerialPort.GetPortNames();
            short CountAddrMBFor = 0;
            int baudrate = 0;
            int parity = 0;
            int stopBit = 1;

            // WPF controls may only be read on their owning thread, so all settings are copied
            // into locals here before probing. If nothing is selected, the defaults above remain:
            // baudrate 0, parity 0, stop bits 1.
            Dispatcher.Invoke(() =>
            {
                CountAddrMBFor = Convert.ToInt16(TB_AddrModbus.Value); //получаем данные счётчика индикации и адреса модбаса перед началом поиска
                mainPageModelView.Clear(); //очищаем
                ComboBoxItem comboItem = (ComboBoxItem)CB_BaudrateMB.SelectedValue; // достаём данные по скорости передачи данных
                if (comboItem != null)
                {
                    string baudrateStr = comboItem.Content.ToString();
                    baudrate = Convert.ToInt32(baudrateStr); //получаем значение скорости

                    // Settings are saved to the registry only when a baud rate item is selected.
                    SetDataToReg(CB_BaudrateMB.SelectedIndex, CountAddrMBFor,CB_Parity.SelectedIndex,CB_StopBit.SelectedIndex); //пишем в реестр 
                }
                // The parity index is passed as the parity value itself, so index 2 becomes parity
                // 2.
                parity = CB_Parity.SelectedIndex; //достаем данные по четности
                ComboBoxItem stopBitItem = (ComboBoxItem)CB_StopBit.SelectedValue; //и по стоп-биту
                if (stopBitItem != null)
                {
                    string stopBitStr = stopBitItem.Content.ToString();
                    stopBit = Convert.ToInt32(stopBitStr);
                }
            });

            // Addresses form the outer loop and ports the inner one. With a count of 2 and ports
            // COM1 and COM2, the probe order is (1,COM1), (1,COM2), (2,COM1), (2,COM2). A count of
            // 0 probes nothing.
            for (short j = 1; j <= CountAddrMBFor && !IsStopFindDevice; j++) //пробегаем по диапазону Modbus адресов до значения счетчика 
            {
                foreach (string comPort in registeredComPorts) // пробегаем по всем комп. портам
                {
                    if (IsStopFindDevice) //если нажато стоп
                    {
                        // Leaves only the port loop. The outer loop condition checks the same flag
                        // and ends the search.
                        break;
                    }
                    else
                    {
                        // A null result, meaning nothing answered, is skipped. Only devices whose
                        // Id equals DeviceId.REPEY are listed.
                        DevData dev = Global.modbusClient.CheckDeviceAndGetData(comPort, j, baudrate, stopBit, parity); //проверяем устройство

                        // Если устройство  найдено и ID его равно REPEY
                        if (dev != null && dev.Id == (uint)DeviceId.REPEY)
                        {
                            // Each matching device switches the page to its found state and adds a
                            // list entry on the UI thread. The displayed name comes from the
                            // m_nameDevNiz resource, not from the device.
                            Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                bg_repey.Visibility = Visibility.Visible;
                                FindDeviceLarge.Visibility = Visibility.Hidden;

                                (System.Windows.Application.Current.MainWindow as MainWindow).SetBackgroundColor((Brush)System.Windows.Application.Current.Resources["BackgroundColor1"]);

                                var nameDevNiz = (string)Application.Current.Resources["m_nameDevNiz"];
                                mainPageModelView.addDevicesData(nameDevNiz, (int)dev.AddrMb, dev.PortName, dev.Baudrate, dev.SerialNum, dev.StopBit, dev.Parity, false, dev.Status);
                            }));
                        }
                    }
                }
            }

            // Restores the idle state on the UI thread, which allows the next StartFindDevice call
            // to begin a new search.
            Dispatcher.Invoke(() =>
            {
                IsStopFindDevice = true;
                FindDevice.IsChecked = false;
                FindDeviceLarge.IsChecked = false;
                waitPoisk.Visibility = Visibility.Collapsed;
            });
            //мы закончили.
            Logger.Info("Окончена процедура поиска");

        }


        /// <summary>
        /// Записать значение в реестр
        /// </summary>
        private void SetDataToReg(int baudRateIndex, int modbusAddress, int parityIndex, int stobBitsIndex)
        {
            try
            {
                // Opens HKCU\Software writable and creates the manufacturer and product subkeys
                // when they are missing before writing the four integers.
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);
                RegistryKey compKey = key.OpenSubKey(ManufacturerName, true);
                if (compKey == null)
                {
                    compKey = key.CreateSubKey(ManufacturerName, true);
                }


                RegistryKey repeKey = compKey.OpenSubKey(ProductName, true);
                if (repeKey == null)
                {
                    repeKey = compKey.CreateSubKey(ProductName, true);
                }

                repeKey.SetValue(BaudRateKeyName, baudRateIndex);
                repeKey.SetValue(ModbusAddressKeyName, modbusAddress);
                repeKey.SetValue(ParityKeyName, parityIndex);
                repeKey.SetValue(StopBitsKeyName, stobBitsIndex);
            }
            catch
            {}
        }

        /// <summary>
        /// Получить данные из реестра
        /// </summary>
        private void GetDataReg()
        {
            try
            {
                RegistryKey registry = Registry.CurrentUser;

                // A missing subkey gives a null key, and the defaults below apply.
                RegistryKey key = registry.OpenSubKey("Software")
                                             ?.OpenSubKey(ManufacturerName)
                                             ?.OpenSubKey(ProductName);
                RegistryKey keyForKiwi = registry.OpenSubKey(ManufacturerNameForKiwi)
                                             ?.OpenSubKey(ProductNameForKiwi);


                object baudRateIndex = key?.GetValue(BaudRateKeyName);
                // Missing values fall back to baud index 5, address count 1, parity index 0 and
                // stop bit index 0.
                CB_BaudrateMB.SelectedIndex = baudRateIndex == null ? 5 : (int)baudRateIndex;

                // The manual-connect baud box starts with the same selection as the search box.
                CB_ManualBaudrate.SelectedIndex = CB_BaudrateMB.SelectedIndex;

                object modbusAddress = key?.GetValue(ModbusAddressKeyName);
                TB_AddrModbus.Value = modbusAddress == null ? 1 : (int)modbusAddress;

                object parityIndex = key?.GetValue(ParityKeyName);
                CB_Parity.SelectedIndex = parityIndex == null ? 0 : (int)parityIndex;

                object stopbitsIndex = key?.GetValue(StopBitsKeyName);
                CB_StopBit.SelectedIndex = stopbitsIndex == null ? 0 : (int)stopbitsIndex;

                object debugFlag = keyForKiwi?.GetValue("debug");

                // Debug mode is on only when the value exists and is an integer greater than 0.
                Global.IsDebugFlag = debugFlag != null && (int)debugFlag > 0;
            }
            catch (Exception)
            {
                // A non-integer stored value makes a cast throw. The current control values are
                // then written back over the stored ones, and Global.IsDebugFlag is left as it
                // was.
                SetDataToReg(CB_BaudrateMB.SelectedIndex, Convert.ToInt16(TB_AddrModbus.Value), CB_Parity.SelectedIndex, CB_StopBit.SelectedIndex);
            }
        }
        private void LBDevicesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Двойной клик по найденному устройству
        /// </summary>
        private void LBDevicesList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            // The button stays disabled while ConnectDevice probes the port synchronously on the
            // UI thread.
            ConnectDevice(sender);
            (sender as Button).IsEnabled = true;
        }

        private void Grid_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ConnectDevice_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            ConnectDevice(sender);
            (sender as Button).IsEnabled = true;
        }

        private void ManualConnectDevice_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            // Resets the serial transport of the current memory map, if there is one, before
            // probing a new port.
            Global.modbusClient.GetMemMap()?.modbusTransport.ResetSerial();

            short addrMb = 0;
            int baudrate = 0;
            int parity = 0;
            int stopBit = 1;
            string portName = "";

            addrMb = Convert.ToInt16(TB_ManualAddr.Value); //получаем значение Modbus-адреса

            ComboBoxItem comboItem = (ComboBoxItem)CB_ManualBaudrate.SelectedValue; //Получаем значение скорости из комбобокса
            if (comboItem != null)
            {    
                baudrate = Convert.ToInt32(comboItem.Content.ToString()); //Преобразуем в инт
            }
           
            parity = CB_ManualParity.SelectedIndex; //коиндекс в готовый int для порта
           
            ComboBoxItem stopBitItem = (ComboBoxItem)CB_ManualStopBit.SelectedValue; //достаем значение выделенного стоп-бита для порта
            
            if (stopBitItem != null)
            {
                stopBit = Convert.ToInt32(stopBitItem.Content.ToString());
            }

            try
            {
                portName = CB_ComPort.Text;

                // CheckDevice and SetHandlePort take the transport by ref, so they may replace the
                // instance created here.
                ITransport transport = ModbusClient.GetTrasport(portName, baudrate, stopBit, parity);
                if (Global.modbusClient.CheckDevice(addrMb, ref transport))
                {
                    Global.modbusClient.SetHandlePort(addrMb, ref transport);
                    // A manual connection builds its own model with Id 0, serial number 1 and no
                    // image name. Unlike ConnectDevice, this path stops neither the search nor the
                    // port watcher.
                    Global.DeviceData = new DeviceDataModel( (string)Application.Current.Resources["m_nameDevNiz"],
                                                             0,
                                                             addrMb,
                                                             portName,
                                                             baudrate,
                                                             "",
                                                             1,
                                                             stopBit,
                                                             parity);

                }
                else
                {
                    (sender as Button).IsEnabled = true;
                    // A failed probe re-enables the button and stays on this page.
                    return;
                }
                (Application.Current.MainWindow as MainWindow)?.GoToRepeiPage(Global.DeviceData, false);
            }
            catch (Exception)
            {
            }

            (sender as Button).IsEnabled = true;
        }

        // Обработчик выбора определенного устройства в списке
        private void ConnectDevice(object sender)
        {
            // Stopping both first ends the background probing at its next flag check and
            // suppresses watcher-triggered restarts. If the probe below fails, both stay stopped
            // until StartMaintPage runs.
            IsStopFindDevice = true;
            _watcher.Stop();

            {
                // Only buttons whose DataContext is a DeviceModelView connect. Any other sender
                // does nothing beyond stopping the search.
                if ((sender as Button).DataContext is DeviceModelView)
                {
                    DeviceDataModel data = ((DeviceModelView)((Button)sender).DataContext).DeviceData;
                    Global.modbusClient.GetMemMap()?.modbusTransport.ResetSerial();
                    ITransport transport = ModbusClient.GetTrasport(data.PortName, data.Baudrate, data.StopBit, data.Parity);
                    if (Global.modbusClient.CheckDevice(data.AddrMb, ref transport))
                    {
                        Global.modbusClient.SetHandlePort(data.AddrMb, ref transport);
                        Global.DeviceData = data;
                    }
                    else
                    {
                        return;
                    }
                    (Application.Current.MainWindow as MainWindow)?.GoToRepeiPage(data, false);
                }
            }
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Walks from the TextBox to its parent StackPanel's DeviceModelView. A different
                // layout makes these casts throw.
                DeviceDataModel data = ((REPEI.ModelView.DeviceModelView)((StackPanel)((TextBox)sender).Parent).DataContext).DeviceData;

                ITransport transport = ModbusClient.GetTrasport(data.PortName, data.Baudrate, data.StopBit, data.Parity);
                // Re-probes the row's saved settings and binds the port only if the device
                // answers. Failure is silent.
                if (Global.modbusClient.CheckDevice(data.AddrMb, ref transport))
                {
                    Global.modbusClient.SetHandlePort(data.AddrMb, ref transport);
                }
            }
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Rows whose PortName is "BLE" leave the event unhandled. Every other row,
                // including one whose lookup throws, marks it handled so the selection change does
                // not bubble further.
                if (((REPEI.ModelView.DeviceModelView)((StackPanel)((ComboBox)sender).Parent).DataContext).DeviceData.PortName == "BLE")
                {
                    return;
                }
            }
            catch
            {

            }
            e.Handled = true;
        }
        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DeviceDataModel data = ((REPEI.ModelView.DeviceModelView)((StackPanel)((ComboBox)sender).Parent).DataContext).DeviceData;

                // Uses the overloads that take the port settings directly instead of a transport.
                // Focus moves to the next control only after a successful probe.
                if (Global.modbusClient.CheckDevice(data.PortName, data.AddrMb, data.Baudrate, data.StopBit, data.Parity))
                {
                    Global.modbusClient.SetHandlePort(data.PortName, data.AddrMb, data.Baudrate, data.StopBit, data.Parity);
                    (e.OriginalSource as Control).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }


        }

        public bool checkedPass()
        {
            // Authorization is requested only when the current access level is 0 or less. The
            // dialog's result then decides the return value.
            if (!(Global.modbusClient.GetMemMap().GetAccess() > 0))
            {
                if (!NewEvetsAuthorization())
                {
                    return false;
                }
            }

            return true;
        }


        #region ComPort_Events
        private void CB_ComPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void CB_ComPort_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion

    }
}
