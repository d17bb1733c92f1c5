/*
 * Xamarin.Forms page that creates its own view model, binds it as context before loading XAML, and
 * hands each appearance to the view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class VerEntradaCana : ContentPage
    {
        private readonly VerEntradaCanaViewModel VerEntradaCanaViewModel;
        public VerEntradaCana ()
		{
			VerEntradaCanaViewModel = new VerEntradaCanaViewModel();
			// Set before InitializeComponent, so XAML elements inherit this context as they are
			// created.
			BindingContext = VerEntradaCanaViewModel;

            InitializeComponent ();
		}
        protected override void OnAppearing()
        {
            VerEntradaCanaViewModel.OnAppearing();
        }
    }
}
