/*
 * Shows the list of SelecionarUsinaViewModel and tells it to load on every appearing. A tapped row
 * is passed to EscolheuUsina subscribers as the ItemTappedEventArgs, whose Item holds the choice,
 * and then the page closes itself with PopModalAsync. It must be opened as a modal page with a
 * subscriber attached.
 */
using System;
using mibeTec.ViewModels.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec.Views.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecionarUsinaPage : ContentPage
    {
        SelecionarUsinaViewModel selecionarUsinaViewModel;

        public event EventHandler EscolheuUsina;

        public SelecionarUsinaPage()
        {
            InitializeComponent();
            selecionarUsinaViewModel = new SelecionarUsinaViewModel();
            BindingContext = selecionarUsinaViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            selecionarUsinaViewModel.OnAppearing();
        }

        async void SelecionarUsinaItemTapped(object sender, ItemTappedEventArgs e)
        {
            selecionarUsinaViewModel.IsBusy = true;
            if (e.Item == null)
                return;
            EscolheuUsina(this, e);
            await Navigation.PopModalAsync();
            selecionarUsinaViewModel.IsBusy = false;
        }
    }
}
