/*
 * Shows a modal page for picking a fleet, bound to a SelecionarFrotasViewModel that can be built
 * with or without a type filter. The view model reloads each time the page appears. Tapping an
 * item passes it to EscolheuFrota subscribers, then closes the modal.
 */
using System;
using mibeTec.ViewModels.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec.Views.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecionarFrotaPage : ContentPage
    {
        mibeTec.ViewModels.Helpers.SelecionarFrotasViewModel selecionarFrotaViewModel;

        public event EventHandler EscolheuFrota;

        public SelecionarFrotaPage()
        {
            InitializeComponent();
            selecionarFrotaViewModel = new SelecionarFrotasViewModel();
            BindingContext = selecionarFrotaViewModel;
        }

        public SelecionarFrotaPage(string tipo)
        {
            InitializeComponent();
            selecionarFrotaViewModel = new SelecionarFrotasViewModel(tipo);
            BindingContext = selecionarFrotaViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model refreshes its data here, after the base handler runs.
            selecionarFrotaViewModel.OnAppearing();
        }
        async void SelecionarFrotaItemTapped(object sender, ItemTappedEventArgs e)
        {
            selecionarFrotaViewModel.IsBusy = true;
            if (e.Item == null)
                return;
            // Subscribers receive the original ItemTappedEventArgs and read the chosen fleet from
            // e.Item. They run before the modal is popped.
            EscolheuFrota(this, e);
            await Navigation.PopModalAsync();
            selecionarFrotaViewModel.IsBusy = false;
        }
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
