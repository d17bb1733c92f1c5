/*
 * Binds the page to one VerHorasMaquinaFinalizadaViewModel kept for the page's lifetime. It calls
 * that model's OnAppearing each time the page comes into view, so the model's work runs again on
 * every return, not only once.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerHorasMaquinaFinalizada : ContentPage
    {
        private VerHorasMaquinaFinalizadaViewModel verHorasMaquinaFinalizadaViewModel;

        public VerHorasMaquinaFinalizada()
        {
            InitializeComponent();
            verHorasMaquinaFinalizadaViewModel = new VerHorasMaquinaFinalizadaViewModel();
            BindingContext = verHorasMaquinaFinalizadaViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            verHorasMaquinaFinalizadaViewModel.OnAppearing();
        }
    }
}
