using System;
using System.Collections.Generic;
using System.Windows;
using REPEI.Helpers;
using REPEI.Model;
using Modbus.MemoryMap;
using Modbus.ModbusClient;
using kiwi_BinaryOutputSignalID = ModbusLib.ModbusClient.MemoryMapDevice.Param.kiwi_BinaryOutputSignalID;
using kiwi_FaultDetectorBinaryOutputSignalID = ModbusLib.ModbusClient.MemoryMapDevice.Param.kiwi_FaultDetectorBinaryOutputSignalID;

namespace REPEI.Model
{
    /// <summary>
    /// One binary-output signal row; its display name comes from the resources using a key derived
    /// from the signal id, or, where they hold none, is the name handed to the constructor.
    /// </summary>
    class SignalDO_Model : Notifier
    {

        /// <summary>
        /// Отображать сигнал в списке. Только для D0
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Состояние
        /// </summary>
        private bool Value_ = false;

        /// <summary>
        /// Название устанки
        /// </summary>
        private string Name_ = "";

        /// <summary>
        /// Название для ресурса
        /// </summary>
        private string KeyName_ = "";

        public bool Value
        {
            get
            {
                return this.Value_;
            }
            set
            {
                this.Value_ = value;
                this.NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public SignalDO_Model(int idx, bool value, string name, bool isPo = false)
        {
            this.Value = value;
            this.Name = name;
            var keyName = (kiwi_BinaryOutputSignalID)idx + "";
            // With isPo set, the id is read against the fault-detector enum instead of the general
            // binary-output enum.
            if (isPo)
                keyName = (kiwi_FaultDetectorBinaryOutputSignalID)idx + "";
            // The key is set only when the enum name is longer than the cut prefix; otherwise
            // KeyName stays empty, the empty key finds nothing and Name gives the name handed in.
            if (keyName.Length> "KIWI_BOSID_".Length - 1)
                this.KeyName = "m_strBos" + keyName.Remove(0, "KIWI_BOSID_".Length - 1).ToLowerInvariant();
        }

        /// <summary>
        /// Название сигнала
        /// </summary>
        public string Name
        {
            get
            {
                // The resources' string for KeyName; where they hold none, the name passed in (Name_).
                return Application.Current.Resources[KeyName] as string ?? Name_;
            }
            set
            {
                this.Name_ = value;
                this.NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Название для ресурсов
        /// </summary>
        public string KeyName
        {
            get
            {
                return this.KeyName_;
            }
            set
            {
                this.KeyName_ = value;
                this.NotifyPropertyChanged("KeyName");
            }
        }
    }
}
