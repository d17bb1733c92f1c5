/*
 * Properties store into private backing fields through SetProperty, which writes a value and
 * raises PropertyChanged only when it differs, and the compiler fills in the property's name. The
 * dialog helpers forward to the current application's main page, so they need Application.Current
 * with a MainPage set before any view model calls them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace mibeTec.ViewModels
{
    /// <summary>
    /// Base of every view model: title, busy state and message, change notification, and the
    /// alerts and action sheets shown through the main page.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private string _Title = string.Empty;
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { SetProperty(ref _IsBusy, value); }
        }

        private string _BusyMessage = string.Empty;
        public string BusyMessage
        {
            get { return _BusyMessage; }
            set { SetProperty(ref _BusyMessage, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with the type's default equality, so assigning IsBusy = true twice stores it
        /// and raises PropertyChanged only the first time. The result tells the caller whether
        /// anything changed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// A one-button alert yields no choice, so this waits for the dialog to close and then
        /// always returns true, which lets callers await both overloads the same way.
        /// </summary>
        protected async Task<bool> DisplayAlert(string title, string message, string cancel)
        {
            await Application.Current.MainPage.DisplayAlert(title, message, cancel);
            return true;
        }

        /// <summary>
        /// The task gives true when the accept button is pressed and false for cancel.
        /// </summary>
        protected Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }

        protected Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return Application.Current.MainPage.DisplayActionSheet(title, cancel, destruction, buttons);
        }
    }
}
