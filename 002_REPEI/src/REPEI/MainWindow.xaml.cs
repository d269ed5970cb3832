/*
 * Hosts the app's single frame and switches it between the device list page and the device page.
 * Each switch resets shared Global and dictionary state and writes any pending settings to the
 * device. At construction it fetches a version text from the update server. Both versions are
 * normalized to four numeric parts, and if the server's is newer the update dialog is raised
 * through the bound MainWindowsModelView. The download button saves the installer asynchronously
 * into a per-user temp folder, and the completion handler starts it and closes the window.
 */
using REPEI.Model;
using IRIS.Controls;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Reflection;
using System.ComponentModel;
using System.Net.NetworkInformation;
using REPEI.ModelView.Calibration;
using REPEI.ModelView.Lists;

namespace REPEI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// mainPage is the shared MainView.Instance, reused on every return, whereas repeiPage is
        /// rebuilt each time GoToMainPage runs.
        /// </summary>
        private MainView mainPage;
        private RepeiView repeiPage=null;
        private AdBanner adBanner;
        /// <summary>
        /// Goes through the model view so the window's bound background picks up the change
        /// notification.
        /// </summary>
        public void SetBackgroundColor(Brush color) => modelView.BagroundColorMainWindow = color;
 
        public MainWindowsModelView modelView;

        /// <summary>
        /// One client serves both the startup version check and the installer download; its 2000 ms
        /// default limit bounds the synchronous check.
        /// </summary>
        private WebClientWithTimeout webClient;

        /// <summary>
        /// LocalApplicationData\Temp\Repey; the installer is saved there under SETUP_FILE_NAME.
        /// </summary>
        private readonly string temporaryDirectory;
        private const string SETUP_FILE_NAME = "REPEYSetup.exe";
        private const string VERSION_FILE_NAME = "RepeyVerSetup.txt";
        
        private const string PATH_TO_SETUP_URI = "https://updates.example/resourses/soft/repey/";
        private const string VERSION_FILE_URI = PATH_TO_SETUP_URI + VERSION_FILE_NAME;
        private const string SETUP_FILE_URI = PATH_TO_SETUP_URI + SETUP_FILE_NAME;

        public MainWindow()
        {
            mainPage = MainView.Instance;
            repeiPage = new RepeiView();
            

            modelView = new MainWindowsModelView();
            webClient = new WebClientWithTimeout();
            webClient.DownloadProgressChanged += DownloadProgressChanged;
            webClient.DownloadFileCompleted += DownloadFileCompleted;
            temporaryDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "Repey";

            // Must precede any use of pFrame or cbLanguage, which the XAML creates.
            InitializeComponent();
            modelView.BagroundColorMainWindow = (Brush)Application.Current.Resources["BackgroundColor"];
            pFrame.Navigate(mainPage);

            if (!Directory.Exists(temporaryDirectory))
            {
                Directory.CreateDirectory(temporaryDirectory);
            }

            // Null when the entry assembly has no informational version attribute;
            // NormalizeVersionString then fails and the comparison is skipped.
            modelView.Version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.ToUpper();

            DataContext = modelView;
            
            try
            {
                // Runs on the UI thread while the window is being built, so an unreachable server
                // delays startup up to the client timeout; any network error lands in the outer
                // catch and leaves no update flagged.
                string versionNew = webClient.DownloadString(VERSION_FILE_URI);

                if (!string.IsNullOrWhiteSpace(versionNew))
                {
                    // Set before parsing, so the server's text is shown even when it cannot be
                    // compared.
                    modelView.VersionNew = versionNew;

                    try
                    {
                        string currentVersion = NormalizeVersionString(modelView.Version);
                        string updatedVersion = NormalizeVersionString(versionNew.Trim());

                        Version currentVersionObj = new Version(currentVersion);
                        Version updatedVersionObj = new Version(updatedVersion);

                        if (currentVersionObj.CompareTo(updatedVersionObj) < 0)
                        {
                            modelView.IsNeedUpdate = true;
                            modelView.SUpdate = SostUpdate.SU_DialogUpdate;
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // Reached for a null current version or an empty normalized string;
                        // malformed parts such as "1..2" raise FormatException and fall to the
                        // outer catch instead.
                        Console.WriteLine("Invalid version format: " + ex.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error fetching version: " + e.Message);
            }
        }

        private string NormalizeVersionString(string version)
        {
            string normalized = Regex.Replace(version, @"[^\d\.]", "");
            var parts = normalized.Split('.');

            while (parts.Length < 4)
            {
                normalized += ".0";
                // Re-splitting after each append keeps the loop condition in step with the growing
                // string.
                parts = normalized.Split('.');
            }

            if (parts.Length > 4)
            {
                normalized = string.Join(".", parts.Take(4));
            }

            return normalized;
        }

        #region -> Навигация

        private void Kiwi_Click(object sender, RoutedEventArgs e)
        {
            this.GoToMainPage();
        }

        public void GoToMainPage(bool IsClearListDevices = false)
        {
            Global.IsDeviceWindow = false;
            
            this.cbLanguage.Visibility = Visibility.Visible;
            SetBackgroundColor((Brush)Application.Current.Resources["BackgroundColor1"]);

            SignalsList_ModelView.ResetData();
            SysJournal_ModelView.ResetData();
            DiagnosticInfo.ReInit();
            Dictionary.RepeyDictionaryDefs.ReInit();
            // Pending settings are pushed to the device before leaving it; the flag is cleared
            // first so the push happens once. Window_Closed repeats this block.
            if (REPEI.ModelView.Settings_ModelView.IsNeedSaveSettings == true)
            {
                REPEI.ModelView.Settings_ModelView.IsNeedSaveSettings = false;
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).ApplyUst();
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).ApplyUstsWithoutResponse();
            }
            if (IsClearListDevices==true)
                mainPage.ClearListDevices();
            pFrame.Navigate(mainPage);
            System.Threading.Thread.Sleep(200);
            mainPage.StartMaintPage();
            // After the main page restarts, the serial transport and device globals are cleared,
            // and a fresh RepeiView means the next device session does not inherit the previous
            // page's state.
            Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).modbusTransport.ResetSerial();
            Global.DeviceData = null;
            Global.IsInitDevice = false;
            repeiPage = new RepeiView();
        }

        /// <summary>
        /// data goes both to the frame as navigation state and to SaveDataDev; IsInitDevice becomes
        /// true only after the page is prepared.
        /// </summary>
        public void GoToRepeiPage( object data =null,bool isOfflineMode = false)
        {
            Global.IsExit = false;
            DiagnosticInfo.ReInit();
            Dictionary.RepeyDictionaryDefs.ReInit();
            Global.IsDeviceWindow = true;

            this.cbLanguage.Visibility = Visibility.Hidden;
            SetBackgroundColor((Brush)Application.Current.Resources["RepeyBackground"]);

            pFrame.Navigate(repeiPage, data);
            repeiPage.TabItem_Loaded();
            repeiPage.SaveDataDev(data, isOfflineMode);
            Global.IsInitDevice = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (REPEI.ModelView.Settings_ModelView.IsNeedSaveSettings == true)
            {
                REPEI.ModelView.Settings_ModelView.IsNeedSaveSettings = false;
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).ApplyUst();
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).ApplyUstsWithoutResponse();
            }
        }

        private void pFrame_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
        #endregion


        #region Update
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Ignored unless the device page is showing: GoToRepeiPage sets IsDeviceWindow and
            // GoToMainPage clears it.
            if (!Global.IsDeviceWindow)
            {
                return;
            }
            mainPage.checkedPass();
        }

        private void CloseUpdateDialog_Click(object sender, RoutedEventArgs e)
        {
            // Only resets the dialog and its progress; a running download continues and its
            // completion handler still fires.
            modelView.ProgressUpdate = 0;
            modelView.SUpdate = SostUpdate.SU_NotAction;
        }

        private void ShowUpdateDialog_Click(object sender, RoutedEventArgs e)
        {
            modelView.SUpdate = SostUpdate.SU_DialogUpdate;
        }

        private void DownloadUpdate_Click(object sender, RoutedEventArgs e)
        {
            AsynchUpdate();
        }

        public void AsynchUpdate()
        {
            // Prevents a second DownloadFileAsync while one is running, which WebClient rejects.
            // The flag is cleared here only if starting fails, otherwise by DownloadFileCompleted.
            if (!modelView.IsStartDownUpdate)
            {
                modelView.IsStartDownUpdate = true;
                try
                {
                    webClient.DownloadFileAsync(new Uri(SETUP_FILE_URI), temporaryDirectory + Path.DirectorySeparatorChar + SETUP_FILE_NAME);
                }
                catch (Exception)
                {
                    modelView.IsStartDownUpdate = false;
                }
            }
        }

        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cleared first so failure, cancellation and success all leave the dialog idle and a
            // new download possible.
            modelView.IsStartDownUpdate = false;
            modelView.ProgressUpdate = 0;
            string tempPath = temporaryDirectory + Path.DirectorySeparatorChar + SETUP_FILE_NAME;
            if (e.Error != null || e.Cancelled)
            {
                MessageWindow.ShowDialogMessage("Не удалось загрузить файл для обновления.", "Предупреждение");
                return;
            }
            MessageWindow.ShowDialogMessage("Загрузка завершена. Сейчас программа будет обновлена.", "Информация");
            // A missing file after a reported success is treated as a failed download; on success
            // the installer runs as a separate process and this window closes.
            if (File.Exists(tempPath))
            {
                ProcessStartInfo info = new ProcessStartInfo(tempPath);
                Process.Start(info);
                this.Close();
                return;
            }
            MessageWindow.ShowDialogMessage("Не удалось загрузить файл для обновления.", "Предупреждение");
        }

        /// <summary>
        /// ProgressPercentage runs 0 to 100 and feeds the dialog's progress display.
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) => modelView.ProgressUpdate = e.ProgressPercentage;

        #endregion

        private void SynchTime_Click(object sender, RoutedEventArgs e)
        {
            // Sends the PC's current local time together with its local time zone to the device.
            DateTime timeInstrum = DateTime.Now;
            TimeZoneInfo timeZone = TimeZoneInfo.Local;
            Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SynchTime(timeInstrum, timeZone);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.AdBannerNeverShow == false)
            {
                // ShowDialog blocks until the banner closes; Owner is set so CenterOwner centers
                // it over this window.
                adBanner = new AdBanner();
                adBanner.Owner = this;
                adBanner.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                adBanner.ShowDialog();
            }
        }
    }
}
