/*
 * Bindable name-and-flag pair; each setter stores its value and raises a change notification under
 * its property name, so a bound check box and its label refresh.
 */
using System;

namespace REPEI.Model
{
    internal class CheckBox_Model : Notifier
    {

        private String Name_ = "";
        public String Name
        {
            get
            {
                return Name_;
            }
            set
            {
                Name_ = value;
                NotifyPropertyChanged("Name");
            }
        }

        private bool Value_;
        public bool Value
        {
            get
            {
                return Value_;
            }
            set
            {
                Value_ = value;
                NotifyPropertyChanged("Value");
            }
        }

    }
}
