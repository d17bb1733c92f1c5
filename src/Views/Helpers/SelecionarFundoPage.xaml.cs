/*
 * Shows the list of SelecionarFundoViewModel and tells it to load each time the page appears. A
 * tapped row raises EscolheuFundo with the tap's arguments, so the subscriber reads the choice
 * from their Item, and then the page pops itself off the modal stack. The opener must therefore
 * push it modally and subscribe before a row can be tapped.
 */
using System;
using mibeTec.ViewModels.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec.Views.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecionarFundoPage : ContentPage
    {
        SelecionarFundoViewModel selecionarFundoViewModel;

        public event EventHandler EscolheuFundo;

        public SelecionarFundoPage()
        {
            InitializeComponent();
            selecionarFundoViewModel = new SelecionarFundoViewModel();
            BindingContext = selecionarFundoViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            selecionarFundoViewModel.OnAppearing();
        }

        async void SelecionarFundoItemTapped(object sender, ItemTappedEventArgs e)
        {
            selecionarFundoViewModel.IsBusy = true;
            if (e.Item == null)
                return;
            EscolheuFundo(this, e);
            await Navigation.PopModalAsync();
            selecionarFundoViewModel.IsBusy = false;
        }
    }
}
