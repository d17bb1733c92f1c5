/*
 * Keeps a single VerHorasParadasViewModel as the binding context and forwards every OnAppearing to
 * it, so the model acts again each time the user comes back to the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerHorasParadas : ContentPage
    {
        private VerHorasParadasViewModel verHorasParadasViewModel;

        public VerHorasParadas()
        {
            InitializeComponent();
            verHorasParadasViewModel = new VerHorasParadasViewModel();
            BindingContext = verHorasParadasViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            verHorasParadasViewModel.OnAppearing();
        }
    }
}
