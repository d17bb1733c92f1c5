using System;
using mibeTec.Models;
using mibeTec.ViewModels;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin;
using mibeTec.Services;
using System.Linq;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {
        MenuViewModel menuViewModel; //liga a ViewModel, base de tudo na tela
        public Menu()
        {
            InitializeComponent();

            menuViewModel = new MenuViewModel();  //preenche a referencia da ViewModel
            this.BindingContext = menuViewModel;  //Main tem como base a ViewModel
        }
        protected override void OnAppearing()
        {
            SetButton();
            base.OnAppearing();
            
            // Runs after the icons are set, so the view model sees the page already updated.
            menuViewModel.OnAppearing();  //passa a informação da Main(OnAppearing) para a ViewModel
        }

        //Troca a imagem dos botões de consulta quando existem registros com erro
        public void SetButton()
        {
            // Opens a Realm instance on every appearance; because SetButton runs before
            // base.OnAppearing, the icons are already chosen when the page becomes visible.
            var realm = Realm.GetInstance(Settings.RealmConfig);

            // A single stored record whose StatusImage equals "error.png" is enough for the "_not"
            // icon; with zero matches, including an empty table, the normal icon is kept.
            btnConsultaTratos.Source = (realm.All<TBTratosCulturais>().Where(x => x.StatusImage == "error.png").Count()) == 0 ? "cons_trat_cult" : "cons_trat_cult_not";
            btnConsultaHorasMaq.Source = (realm.All<TBHorasMaquina>().Where(x => x.StatusImage == "error.png").Count()) == 0 ? "cons_horas_maq" : "cons_horas_maq_not";
            btnConsultaHorasParadas.Source = (realm.All<TBHorasParadas>().Where(x => x.StatusImage == "error.png").Count()) == 0 ? "cons_horas_para" : "cons_horas_para_not";
            btnConsultaHorasMaqF.Source = (realm.All<TBFinalizarHorasMaquina>().Where(x => x.StatusImage == "error.png").Count()) == 0 ? "cons_horas_final" : "cons_horas_final_not";
        }
    }
}
