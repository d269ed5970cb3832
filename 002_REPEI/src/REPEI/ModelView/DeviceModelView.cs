/*
 * Wraps one DeviceDataModel so a bound view can show it. Each constructor builds the model from
 * one of two sets of parameters: serial-port settings (port, baud rate, stop bit, parity), always
 * passing an empty string in the sixth argument, or Bluetooth data (MAC and BLE name). The
 * DeviceData setter raises a change notice whenever the model is replaced.
 */
using REPEI.Model;
using System.Windows;

namespace REPEI.ModelView
{
    public class DeviceModelView : Notifier
    {
        public DeviceModelView(string name, uint id, int addrMb, string portName, int baudrate, int serialNum, int stopBit = 1, int parity = 0, bool _isCanConnect = false)
        {
            DeviceData = new DeviceDataModel(name, id, addrMb, portName, baudrate, "", serialNum, stopBit, parity);
            DeviceData.IsCanConnect = _isCanConnect;
        }
        /// <summary>
        /// Matches the first constructor except that it also copies status into DeviceData.Status
        /// after the connect flag is set.
        /// </summary>
        public DeviceModelView(string name, uint id, int addrMb, string portName, int baudrate, int serialNum, int stopBit = 1, int parity = 0, bool _isCanConnect = false, uint status = 0)
        {
            DeviceData = new DeviceDataModel(name, id, addrMb, portName, baudrate, "", serialNum, stopBit, parity);
            DeviceData.IsCanConnect = _isCanConnect;
            DeviceData.Status= status;
        }
        public DeviceModelView(string name, uint id, int addrMb, string portName, int baudrate, int serialNum, int stopBit = 1, int parity = 0)
        {
            DeviceData = new DeviceDataModel(name, id, addrMb, portName, baudrate, "", serialNum, stopBit, parity);

        }
        public DeviceModelView(string name, uint id, int addrMb, int serialNum, long mac, string bleName)
        {
            DeviceData = new DeviceDataModel(name, id, addrMb, serialNum, mac, bleName);

        }

        DeviceDataModel selectedDevicesData_;
        public DeviceDataModel DeviceData
        {
            get { return selectedDevicesData_; }
            set
            {
                // Replacing the model notifies bindings of DeviceData itself; changes made inside
                // the model raise no notice from this class.
                selectedDevicesData_ = value;
                NotifyPropertyChanged("DeviceData");
            }
        }
    }
}
