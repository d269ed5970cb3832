/*
 * Node of a menu tree. Each Menu_Model has a text, an icon, a RepeySignDO value and a collection
 * of child nodes of the same type, so nested menus are built by filling Items.
 */
using ModbusLib.ModbusClient.MemoryMapDevice.Param;

using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace REPEI.Model
{
    public class Menu_Model : Notifier
    {
        internal Menu_Model()
        {
        }

        /// <summary>
        /// Маска с подсветки на разделе
        /// </summary>
        private RepeySignDO paramSign_;
        public RepeySignDO ParamSign
        {
            get
            {
                return paramSign_;
            }
            set {
                paramSign_ = value;
                NotifyPropertyChanged("ParamSign");
            }
        }

        private string _menuText;      
        public string MenuText
        {
            get { return _menuText; }
            set
            {
                // Assigning an equal string returns early without a notification.
                if (_menuText == value) return;
                _menuText = value;
                NotifyPropertyChanged("MenuText");
            }
        }

        private BitmapImage _menuIcon;
       
        public BitmapImage MenuIcon
        {
            get { return _menuIcon; }
            set
            {
                // BitmapImage is compared by reference, so only a different object raises
                // MenuIcon.
                if (_menuIcon == value) return;
                _menuIcon = value;
                NotifyPropertyChanged("MenuIcon");
            }
        }

        /// <summary>
        /// Null until assigned; nothing here creates the collection.
        /// </summary>
        private ObservableCollection<Menu_Model> _children;     
        public ObservableCollection<Menu_Model> Items
        {
            get { return _children; }
            set
            {
                _children = value;
                NotifyPropertyChanged("Items");
            }
        }
    }
}
