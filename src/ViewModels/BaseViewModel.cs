using System.ComponentModel;

namespace NdefTagEmulator.ViewModels
{
    /// <summary>
    /// Base for all view models
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isInitializing;

        /// <summary>
        /// Gets or sets a value indicating if the view model is initializing
        /// </summary>
        /// <value><c>true</c> if is initializing; otherwise, <c>false</c>.</value>
        public bool IsInitializing
        {
            get { return isInitializing; }
            set
            {
                if (value == this.isInitializing)
                    return;

                this.isInitializing = value;
                this.OnPropertyChanged("IsInitializing");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the data in the view model is valid
        /// </summary>
        /// <value><c>true</c> if is valid; otherwise, <c>false</c>.</value>
        public bool IsValid { get; set; }

        /// <summary>
        /// Occurs when property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies property changed
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
