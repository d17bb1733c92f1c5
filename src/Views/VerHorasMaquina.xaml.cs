using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerHorasMaquina : ContentPage
    {
        /// <summary>
        /// The page creates and owns this view model, which serves as both the binding context and
        /// the receiver of appearance notifications.
        /// </summary>
        private VerHorasMaquinaViewModel verHorasMaquinaViewModel;

        public VerHorasMaquina()
        {
            InitializeComponent();
            verHorasMaquinaViewModel = new VerHorasMaquinaViewModel();
            BindingContext = verHorasMaquinaViewModel;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not
        /// leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            return true;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears, the view model is notified after the base handler runs.
            verHorasMaquinaViewModel.OnAppearing();
        }
    }
}
