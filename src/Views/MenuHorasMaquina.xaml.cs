/*
 * Xamarin.Forms page that builds its own view model and binds it before loading the compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuHorasMaquina : ContentPage
    {
        private readonly MenuHorasMaquinaViewModel menuHorasMaquinaViewModel;

        public MenuHorasMaquina()
        {
            menuHorasMaquinaViewModel = new MenuHorasMaquinaViewModel();
            // Set before InitializeComponent, so elements created from XAML inherit this view
            // model as their binding context.
            BindingContext = menuHorasMaquinaViewModel;
            InitializeComponent();
        }
    }
}
