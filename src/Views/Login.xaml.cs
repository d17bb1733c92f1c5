using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel();
        }

        /// <summary>
        /// The menu stays behind login until a login succeeds, so the back button does not close
        /// it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
