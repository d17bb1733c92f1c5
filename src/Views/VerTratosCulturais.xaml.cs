/*
 * Holds one VerTratosCulturaisViewModel as its binding context for the page's whole life. It calls
 * the model's OnAppearing whenever the page is shown again, not only the first time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerTratosCulturais : ContentPage
    {
        private VerTratosCulturaisViewModel verTratosCulturaisViewModel;

        public VerTratosCulturais()
        {
            InitializeComponent();
            verTratosCulturaisViewModel = new VerTratosCulturaisViewModel();
            BindingContext = verTratosCulturaisViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            verTratosCulturaisViewModel.OnAppearing();
        }
    }
}
