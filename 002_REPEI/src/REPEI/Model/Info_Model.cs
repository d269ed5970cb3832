/*
 * Bindable description of a device, made of text fields plus a version flag and an unsigned sensor
 * count. Every setter stores its value and raises a change notification under its property name.
 */
using System;

namespace REPEI.Model
{
    internal class Info_Model : Notifier
    {        
        private String NameDevice_;
        public String NameDevice
        {
            get { return NameDevice_; }
            set { NameDevice_ = value; NotifyPropertyChanged("NameDevice"); }
        }

        private String SerialNum_;
        public String SerialNum
        {
            get { return SerialNum_; }
            set { SerialNum_ = value; NotifyPropertyChanged("SerialNum"); }
        }

        private String DateProduction_;
        public String DateProduction
        {
            get { return DateProduction_; }
            set { DateProduction_ = value; NotifyPropertyChanged("DateProduction"); }
        }

        private String VersionPO_;
        public String VersionPO
        {
            get { return VersionPO_; }
            set { VersionPO_ = value; NotifyPropertyChanged("VersionPO"); }
        }

        private bool IsActualVersion_;
        public bool IsActualVersion
        {
            get { return IsActualVersion_; }
            set { IsActualVersion_ = value; NotifyPropertyChanged("IsActualVersion"); }
        }

        private UInt32 CountSensors_;
        public UInt32 CountSensors
        {
            get { return CountSensors_; }
            set { CountSensors_ = value; NotifyPropertyChanged("CountSensors"); }
        }
       
        /// <summary>
        /// Default multi-line title, kept unless a caller assigns another one; neither constructor
        /// changes it.
        /// </summary>
        private string TitleRepei_ = "Репей\nБазовая станция\nНоминальное напряжение питания 220 В\nНоминальное напряжение контролируемых аккумуляторов 12 В";
        public string TitleRepei
        {
            get { return TitleRepei_; }
            set { TitleRepei_ = value; NotifyPropertyChanged("TitleRepei"); }
        }

        /// <summary>
        /// Values go through the property setters, so each one raises its notification as the
        /// object is built.
        /// </summary>
        public Info_Model(String nameDevice, String serialNum, String dateProduction, String versionPO, bool isActualVersion, UInt32 countSensors, string assurance)
        {
            this.NameDevice = nameDevice;
            this.SerialNum = serialNum;
            this.DateProduction = dateProduction;
            this.VersionPO = versionPO;
            this.IsActualVersion = isActualVersion;
            this.CountSensors = countSensors;
            this.Assurance = assurance;
        }

        /// <summary>
        /// Leaves the text fields other than TitleRepei null, IsActualVersion false and
        /// CountSensors 0.
        /// </summary>
        public Info_Model()
        {
           
        }

        private String Assurance_;
        public String Assurance
        {
            get { return Assurance_; }
            set { Assurance_ = value; NotifyPropertyChanged("Assurance"); }
        }
    }
}
