namespace mibeTec.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MenuHorasMaquina : global::Xamarin.Forms.ContentPage {
        
        private readonly mibeTec.ViewModels.MenuHorasMaquinaViewModel MenuHorasMaquinaViewModel;
        
        public MenuHorasMaquina() {
            this.MenuHorasMaquinaViewModel = new mibeTec.ViewModels.MenuHorasMaquinaViewModel();
            // The layout's IsBusy, BusyMessage and tile-command bindings all resolve against this
            // view model.
            this.BindingContext = MenuHorasMaquinaViewModel;
            this.InitializeComponent();
        }
    }
}
