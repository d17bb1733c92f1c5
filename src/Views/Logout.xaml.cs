/*
 * Binds the page to a fresh LogoutViewModel, created along with each instance of the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Logout : ContentPage
    {
        public Logout()
        {
            InitializeComponent();
            BindingContext = new LogoutViewModel();
        }
    }
}
