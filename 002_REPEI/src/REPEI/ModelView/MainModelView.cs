/*
 * Holds the list of found devices for the main window and exposes shared state from the static
 * Global class as bindable properties. Each addDevicesData overload raises CountDev, wraps its
 * parameters in a DeviceModelView that carries the IdDevice field as its id, appends it to
 * DevicesData and logs it. Clear empties the list and resets the count. The constructor forwards
 * every change reported by NotifierStatic as a change of this object. Authorization is handed to
 * whatever handler is assigned to EventAuthorization.
 */
using REPEI.Model;
using System.Collections.ObjectModel;
using System.Windows;

namespace REPEI.ModelView
{
    public interface IAutorizationModelView
    {
        bool InitValueUst();
        bool startAuthorization();
        void NotifierRes();
    }

    public class MainModelView : Notifier, IAutorizationModelView
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        public delegate bool dEventAuthorization();
        bool isAutoFindMode_;
        public bool isAutoFindMode
        {
            get => isAutoFindMode_;
            set => SetProperty(ref isAutoFindMode_, value);
        }
        public bool IsInitDevice
        {
            get => Global.IsInitDevice;
            set
            {
                Global.IsInitDevice = value;
                NotifyPropertyChanged("IsInitDevice");
            }
        }
        /// <summary>
        /// The getter reads the client's connection string directly. The setter ignores the value
        /// and only raises a change notice, so assigning anything makes bindings read the string
        /// again.
        /// </summary>
        public string current_ConnectionString
        {
            get => Global.modbusClient.current_ConnectionString;
            set
            {
                NotifyPropertyChanged("current_ConnectionString");
            }
        }
        /// <summary>
        /// These Global pass-through properties raise no change notice of their own when set,
        /// unlike IsInitDevice.
        /// </summary>
        public bool IsIrisWindow
        {
            get => Global.IsDeviceWindow;
            set => Global.IsDeviceWindow = value;
        }
        public int UD
        {
            get => Global.UD;
            set => Global.UD = value;
        }
        public string TimeIriss
        {
            get => Global.TimeDevice;
            set => Global.TimeDevice = value;
        }

        public bool IsWriteUst
        {
            get => isWriteUst_;
            set { isWriteUst_ = value; NotifyPropertyChanged("IsWriteUst"); }
        }
        bool isWriteUst_;
        public uint CountDev
        {
            get => countDev_;
            set
            {
                countDev_ = value;
                NotifyPropertyChanged("CountDev");
            }
        }
        public ObservableCollection<DeviceModelView> DevicesData
        {
            get { return selectedDevicesData_; }
            set
            {
                selectedDevicesData_ = value;
                NotifyPropertyChanged("DevicesData");
            }
        }
        public MainModelView()
        {
            selectedDevicesData_ = new ObservableCollection<DeviceModelView>();
            // Re-raises each static notice under the same property name. The handler is never
            // removed, so NotifierStatic keeps this instance reachable for as long as
            // NotifierStatic lives.
            NotifierStatic.PropertyChanged += (s, e) => { NotifyPropertyChanged(e.PropertyName); };
        }
        uint countDev_;
        ObservableCollection<DeviceModelView> selectedDevicesData_;
        /// <summary>
        /// Used as the id of every device created by the addDevicesData overloads.
        /// </summary>
        private ushort IdDevice;
        /// <summary>
        /// Must be assigned before startAuthorization is called; invoking it while null throws
        /// NullReferenceException.
        /// </summary>
        public dEventAuthorization EventAuthorization;

        public void addDevicesData(string name, int addrMb, string portName, int baudrate, int serialNum, int stopBit = 1, int parity = 0, bool _isCanConnect = false)
        {
            // The count is raised before the device is added, so a CountDev listener sees the new
            // count while DevicesData does not yet hold the entry.
            CountDev++;
            DeviceModelView devMV = new DeviceModelView(name, IdDevice, addrMb, portName, baudrate, serialNum, stopBit, parity, _isCanConnect);
            DevicesData.Add(devMV);
            Logger.Info(string.Format("добавлен:{0},a:{1},p:{2}", name, addrMb, portName));
        }
        public void addDevicesData(string name, int addrMb, string portName, int baudrate, int serialNum, int stopBit = 1, int parity = 0, bool _isCanConnect = false, uint status = 0)
        {
            CountDev++;
            DeviceModelView devMV = new DeviceModelView(name, IdDevice, addrMb, portName, baudrate, serialNum, stopBit, parity, _isCanConnect, status);
            DevicesData.Add(devMV);
            Logger.Info(string.Format("добавлен:{0},a:{1},p:{2}", name, addrMb, portName));
        }
        public void addDevicesData(string name, int addrMb, string portName, int baudrate, int serialNum, int stopBit = 1, int parity = 0)
        {
            CountDev++;
            DeviceModelView devMV = new DeviceModelView(name, IdDevice, addrMb, portName, baudrate, serialNum, stopBit, parity);
            DevicesData.Add(devMV);
            Logger.Info(string.Format("добавлен:{0},a:{1},p:{2}", name, addrMb, portName));
        }
        public void addDevicesData(string name, int addrMb, int serialNum,long mac,string bleName)
        {
            CountDev++;
            DeviceModelView devMV = new DeviceModelView(name, IdDevice, addrMb, serialNum, mac,bleName);
            DevicesData.Add(devMV);
            Logger.Info(string.Format("добавлен:{0},a:{1},bt:{2}", name, addrMb, bleName));
        }

        /// <summary>
        /// CountDev stays in step with DevicesData only through these methods; editing the
        /// collection directly leaves the count unchanged.
        /// </summary>
        public void Clear()
        {
            DevicesData.Clear();
            CountDev = 0;
        }

        /// <summary>
        /// Always reports success without doing anything.
        /// </summary>
        public bool InitValueUst()
        {
            return true;
        }

        public bool startAuthorization()
        {
            return EventAuthorization();
        }

        public void NotifierRes()
        {
        }
    }

}
