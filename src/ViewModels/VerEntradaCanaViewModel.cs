/*
 * Lists the stored TBEntradaCana records and offers three actions: editing one entry, deleting one
 * entry and deleting every sent entry. Each delete runs in a Realm write and then calls
 * OnAppearing, which reloads Items from the database so the list matches what is stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using mibeTec.Models;
using mibeTec.Services;
using mibeTec.Views;
using Realms;
using Xamarin.Forms;

namespace mibeTec.ViewModels
{
    class VerEntradaCanaViewModel : BaseViewModel
    {
        ObservableCollection<TBEntradaCana> _Items;
        public ObservableCollection<TBEntradaCana> Items
        {
            get { return _Items; }
            set { SetProperty(ref _Items, value); }
        }

        public Command AlterarCommand { get; }
        public Command DeletarCommand { get; }
        public Command DeletarEntradasEnviadasCommand { get; private set; }

        Realm Realm { get; set; }

        public VerEntradaCanaViewModel()
        {
            Title = "Entradas de Cana";
            Realm = Realm.GetInstance(Settings.RealmConfig);

            AlterarCommand = new Command<TBEntradaCana>(
                (TBEntradaCana ficha) => AlterarCmd(ficha), (ficha) => { return !IsBusy; });

            DeletarCommand = new Command<TBEntradaCana>(
                async (TBEntradaCana ficha) => await DeletarCmd(ficha), (ficha) => { return !IsBusy; });

            DeletarEntradasEnviadasCommand = new Command(() => DeletarEnviadasCmd(),() => !IsBusy);

            OnAppearing();
        }

        internal void OnAppearing()
        {
            IsBusy = true;
            // Items is a snapshot: ToList copies the current results, so later writes show up only
            // when this runs again.
            Items = null;
            Items = new ObservableCollection<TBEntradaCana>(Realm.All<TBEntradaCana>().ToList());
            IsBusy = false;
        }

        async void AlterarCmd(TBEntradaCana ficha)
        {
            IsBusy = true;            
            // IsBusy is cleared once the edit page has been pushed, not when editing ends.
            await Application.Current.MainPage.Navigation.PushAsync(new EntradaCana(ficha));
            IsBusy = false;
        }

        async void DeletarEnviadasCmd()
        {
            IsBusy = true;
            if (await DisplayAlert($"Deletar {Title} enviados(a)", $"Deseja deletar todos(a) {Title} enviados(a) ?", "Sim", "Não"))
            {
                try
                {                    
                    Realm.Write(() => {
                        // Sent entries are those whose status image is "sent.png". ToList()
                        // collects them before any removal, so the live query is not changed while
                        // it is being iterated.
                        Realm.All<TBEntradaCana>().Where(x => x.StatusImage == "sent.png").ToList().ForEach(x => { Realm.Remove(x); });
                    });
                    OnAppearing();                    
                }
                catch
                {
                    await DisplayAlert("Erro", "Ocorreu um erro ao tentar deletar a ficha. Tente novamente.", "ok");
                }
            }
            IsBusy = false;
        }


        async Task DeletarCmd(TBEntradaCana ficha)
        {

            IsBusy = true;
            if (await DisplayAlert("Confirmação", "Deseja mesmo deletar?", "Sim", "Não"))
            {
                try
                {
                    // The number is read before the write because a removed Realm object can no
                    // longer be read; it is then used to remove every other entry with the same
                    // Numero.
                    var ChaveAtual = ficha.Numero;
                    Realm.Write(() =>
                    {                    
                        Realm.Remove(ficha);
                        Realm.All<TBEntradaCana>().Where(x => x.Numero == ChaveAtual).ToList().ForEach(x => { Realm.Remove(x); });
                    });
                    OnAppearing();

                }
                catch
                {
                    await DisplayAlert("Erro", "Ocorreu um erro ao tentar deletar a ficha.\nTente novamente.", "ok");
                }
            }
            IsBusy = false;
        }
    }
}
