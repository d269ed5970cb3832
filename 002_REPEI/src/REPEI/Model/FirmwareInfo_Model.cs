/*
 * Bindable record for one firmware item: its current version, and a new version read from the name
 * of a chosen file. Assigning PathToNewFIle does all the work. It extracts a three-part version
 * from the file name, compares it with CurrentVershion, sets IsNeedUpdate and builds NewVershion,
 * so CurrentVershion should be set before the path.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace REPEI.Model
{
    internal class FirmwareInfo_Model : Notifier
    {
        public String StrIdenteficationFirmware { get; set; }
        public String Name { get; set; }

        private String CurrentVershion_;
        public String CurrentVershion
        {
            get { return CurrentVershion_; }
            set { CurrentVershion_ = value; NotifyPropertyChanged("CurrentVershion"); }
        }

        private String NewVershion_;
        public String NewVershion
        {
            get { return NewVershion_; }
            set { NewVershion_ = value; NotifyPropertyChanged("NewVershion"); }
        }

        private String PathToNewFIle_;
        public String PathToNewFIle
        {
            get { return PathToNewFIle_; }
            set {
                PathToNewFIle_ = value;

                // pattern1 takes a version with parts of any length (1.10.2). The dots in pattern2
                // are unescaped, so they match any character.
                string pattern1 = "([0-9]+\\." + "[0-9]+" + "\\." + "[0-9]+)";
                string pattern2 = "(.#\\w+.)";

                // Only the file name, without folder or extension, is searched.
                string FileNameNew = Path.GetFileNameWithoutExtension(PathToNewFIle_);

                // Versions are compared part by part as numbers (1.10.2 is newer than 1.9.0); an
                // empty or unreadable current version is older than any version found in the name.
                string matchedVershionNew = Regex.Match(FileNameNew, pattern1).Value;                                       
                string matchedVershionOld = Regex.Match(CurrentVershion_ ?? "", pattern1).Value;

                // pattern2 takes one character, '#', word characters and one more character. The
                // file name fw_1.4.2_#abc_ gives "1.4.2" and "_#abc_", so NewVershion becomes
                // "1.4.2_#abc_".
                string matchedFormatindNew = Regex.Match(FileNameNew, pattern2).Value;

                Version vNew, vOld;
                // A file name without a three-part version leaves IsNeedUpdate false.
                if (Version.TryParse(matchedVershionNew, out vNew) && (!Version.TryParse(matchedVershionOld, out vOld) || vNew > vOld))
                {
                    IsNeedUpdate = true;                   
                }
                else
                {
                    IsNeedUpdate = false;                    
                }
                this.NewVershion = matchedVershionNew + matchedFormatindNew;
                NotifyPropertyChanged("NewVershion");

                NotifyPropertyChanged("IsNeedUpdate");
                NotifyPropertyChanged("PathToNewFIle");
            }
        }

        private bool IsNeedUpdate_;
        public bool IsNeedUpdate
        {
            get { return IsNeedUpdate_; }
            set { IsNeedUpdate_ = value; NotifyPropertyChanged("IsNeedUpdate"); }
        }

        /// <summary>
        /// Not touched by the path setter; it changes only when assigned directly.
        /// </summary>
        private String FileFormat_;
        public String FileFormat
        {
            get
            {
                return FileFormat_;
            }
            set
            {
                FileFormat_ = value;
                NotifyPropertyChanged("FileFormat");
            }
        }
    }
}
