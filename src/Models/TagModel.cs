/*
 * Bindable tag entry. Each setter stores its value and then calls BaseViewModel's
 * OnPropertyChanged with the property's name, even when the value has not changed.
 */
using NdefTagEmulator.ViewModels;

namespace NdefTagEmulator.Models
{
    public class TagModel : BaseViewModel
    {
        string id, name, data;
        bool isDefault;

        public string Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public string Data
        {
            get { return data; }
            set { data = value; OnPropertyChanged("Data"); }
        }

        public bool IsDefault
        {
            get { return isDefault; }
            set { isDefault = value; OnPropertyChanged("IsDefault"); }
        }
    }
}
