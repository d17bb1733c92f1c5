/*
 * Shows the machine-hour entries stored in Realm for Settings.Usuario and offers editing, deleting
 * a single entry with its dependants, and purging every entry marked as sent. The constructor
 * opens the Realm instance the whole class reuses, wires three commands whose can-execute checks
 * return false while IsBusy is set, and fills Items through OnAppearing. Each delete path reruns
 * OnAppearing after a successful write so the list matches the database.
 */
using mibeTec.Models;
using mibeTec.Services;
using mibeTec.Views;
using Realms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace mibeTec.ViewModels
{
    class VerHorasMaquinaViewModel : BaseViewModel
    {
        private ObservableCollection<TBHorasMaquina> _Items;
        public ObservableCollection<TBHorasMaquina> Items
        {
            // When nothing is assigned, the getter falls back to a new empty collection without
            // storing it.
            get { return _Items ?? new ObservableCollection<TBHorasMaquina>(); }
            set
            {
                _Items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        private Realm Realm;

        public Command AlterarCommand { get; }

        public Command DeletarCommand { get; }

        public Command DeletarMovimentosEnviadosCommand { get; private set; }

        public VerHorasMaquinaViewModel()
        {
            Title = "Horas Máquina";
            Realm = Realm.GetInstance(Settings.RealmConfig);

            AlterarCommand = new Command<TBHorasMaquina>(ficha => AlterarCmd(ficha), ficha => !IsBusy);

            DeletarCommand = new Command<TBHorasMaquina>(async ficha => await DeletarCmd(ficha), ficha => !IsBusy);

            DeletarMovimentosEnviadosCommand = new Command(() => DeletarEnviadosCmd(), () => !IsBusy);

            OnAppearing();
        }

        internal void OnAppearing()
        {
            IsBusy = true;
            // Because of the null assignment, bindings see an empty list before the reloaded one
            // arrives. The new list is a copy of the query as it stands at this moment.
            Items = null;
            Items = new ObservableCollection<TBHorasMaquina>(Realm.All<TBHorasMaquina>().Where(x => x.Usuario == Settings.Usuario).ToList());
            IsBusy = false;
        }

        private async void AlterarCmd(TBHorasMaquina ficha)
        {
            IsBusy = true;
            // Opens the HorasMaquina page with the chosen entry; IsBusy drops as soon as the push
            // finishes.
            await Application.Current.MainPage.Navigation.PushAsync(new HorasMaquina(ficha));
            IsBusy = false;
        }

        private async void DeletarEnviadosCmd()
        {
            IsBusy = true;
            // Title feeds the alert text, and cancelling skips straight to clearing IsBusy.
            if (await DisplayAlert($"Deletar {Title} enviados(a)", $"Deseja deletar todos(a) {Title} enviados(a) ?", "Sim", "Não"))
            {
                try
                {
                    Realm.Write(() =>
                    {
                        // There is no Usuario filter here, so entries of all users with the sent
                        // image are removed. ToList takes a snapshot so the removals don't alter
                        // the sequence being walked.
                        Realm.All<TBHorasMaquina>().Where(x => x.StatusImage == "sent.png").ToList().ForEach(x => {
                            Realm.Remove(x);
                        });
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

        private async Task DeletarCmd(TBHorasMaquina ficha)
        {
            IsBusy = true;
            if (await DisplayAlert("Confirmação", "Deseja mesmo deletar?", "Sim", "Não"))
            {
                try
                {
                    // The key is captured before the write because the removed object's fields
                    // can't be read afterwards.
                    var ChaveAtual = ficha.NumeroLancamento;

                    // The entry, its TBFinalizarHorasMaquina rows and its TBHorasParadas rows with
                    // the same NumeroLancamento are removed in one transaction, so a failure
                    // leaves all of them in place.
                    Realm.Write(() =>
                    {
                        Realm.Remove(ficha);
                        Realm.All<TBFinalizarHorasMaquina>().Where(x => x.NumeroLancamento == ChaveAtual).ToList().ForEach(x =>
                        {
                            Realm.Remove(x);
                        });

                        Realm.All<TBHorasParadas>().Where(x => x.NumeroLancamento == ChaveAtual).ToList().ForEach(x => {
                            Realm.Remove(x);
                        });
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
