/*
 * Lists the current user's finished machine-hour records from Realm and lets the user edit one,
 * delete one together with its linked records, or purge those marked as sent. The constructor
 * opens one Realm instance that every member shares, and OnAppearing loads Items at construction
 * and again after each successful delete. Each command sets IsBusy while it runs, and all three
 * can-execute checks read that flag.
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
    class VerHorasMaquinaFinalizadaViewModel : BaseViewModel
    {
        private ObservableCollection<TBFinalizarHorasMaquina> _Items;
        public ObservableCollection<TBFinalizarHorasMaquina> Items
        {
            // When nothing has been assigned, the getter returns a fresh empty collection without
            // storing it, so bindings never see null.
            get { return _Items ?? new ObservableCollection<TBFinalizarHorasMaquina>(); }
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

        public VerHorasMaquinaFinalizadaViewModel()
        {
            Title = "Horas Máquina Finalidas";
            Realm = Realm.GetInstance(Settings.RealmConfig);

            AlterarCommand = new Command<TBFinalizarHorasMaquina>(ficha => AlterarCmd(ficha), ficha => !IsBusy);

            DeletarCommand = new Command<TBFinalizarHorasMaquina>(async ficha => await DeletarCmd(ficha), ficha => !IsBusy);

            DeletarMovimentosEnviadosCommand = new Command(() => DeletarEnviadosCmd(), () => !IsBusy);

            OnAppearing();
        }

        internal void OnAppearing()
        {
            IsBusy = true;
            Items = null;
            // Setting Items to null first raises a change that exposes the empty fallback, and the
            // reload raises a second one. ToList copies the query results, so the collection's
            // membership stays fixed until the next call.
            Items = new ObservableCollection<TBFinalizarHorasMaquina>(Realm.All<TBFinalizarHorasMaquina>().Where(x => x.Usuario == Settings.Usuario).ToList());
            IsBusy = false;
        }

        private async void AlterarCmd(TBFinalizarHorasMaquina ficha)
        {
            IsBusy = true;
            // IsBusy clears as soon as the page is pushed, not when the user leaves it.
            await Application.Current.MainPage.Navigation.PushAsync(new FinalizarHorasMaquina(ficha));
            IsBusy = false;
        }

        private async void DeletarEnviadosCmd()
        {
            IsBusy = true;
            if (await DisplayAlert($"Deletar {Title} enviados(a)", $"Deseja deletar todos(a) {Title} enviados(a) ?", "Sim", "Não"))
            {
                try
                {
                    Realm.Write(() =>
                    {
                        // The filter tests only the status image, not Usuario, so sent records of
                        // every user are removed; ToList snapshots the matches before they are
                        // removed.
                        Realm.All<TBFinalizarHorasMaquina>().Where(x => x.StatusImage == "sent.png").ToList().ForEach(x => {
                            Realm.Remove(x);
                        });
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

        private async Task DeletarCmd(TBFinalizarHorasMaquina ficha)
        {
            IsBusy = true;
            if (await DisplayAlert("Confirmação", "Deseja mesmo deletar?", "Sim", "Não"))
            {
                try
                {
                    // The key is read before Remove because a removed Realm object can no longer
                    // be read.
                    var ChaveAtual = ficha.NumeroLancamento;

                    // One transaction removes the record plus the TBHorasMaquina and
                    // TBHorasParadas entries that share its NumeroLancamento. If any removal
                    // throws, nothing is committed and the catch shows the alert.
                    Realm.Write(() =>
                    {
                        Realm.Remove(ficha);
                        Realm.All<TBHorasMaquina>().Where(x => x.NumeroLancamento == ChaveAtual).ToList().ForEach(x => {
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
