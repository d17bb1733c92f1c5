/*
 * A popup page from Rg.Plugins.Popup, bound to a new SobreViewModel built with each instance.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using mibeTec.ViewModels;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Sobre : PopupPage
    {
        public Sobre()
        {
            InitializeComponent();
            BindingContext = new SobreViewModel();
        }
    }
}
