/*
 * Lists the TBHorasParadas records in Realm that belong to Settings.Usuario, opens one in the
 * HorasParadas page for editing, and deletes either a single record or every record whose status
 * image marks it as sent. A single Realm instance opened in the constructor backs all queries and
 * writes. OnAppearing reloads Items at construction and after each successful delete. Each command
 * raises IsBusy while it runs, and the can-execute checks of all three return false while it is
 * set.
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
    class VerHorasParadasViewModel : BaseViewModel
    {
        private ObservableCollection<TBHorasParadas> _Items;
        public ObservableCollection<TBHorasParadas> Items
        {
            // This never yields null: while the field is unassigned, each read produces a new
            // empty collection.
            get { return _Items ?? new ObservableCollection<TBHorasParadas>(); }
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

        public VerHorasParadasViewModel()
        {
            Title = "Horas Paradas";
            Realm = Realm.GetInstance(Settings.RealmConfig);

            AlterarCommand = new Command<TBHorasParadas>(ficha => AlterarCmd(ficha), ficha => !IsBusy);

            DeletarCommand = new Command<TBHorasParadas>(async ficha => await DeletarCmd(ficha), ficha => !IsBusy);

            DeletarMovimentosEnviadosCommand = new Command(() => DeletarEnviadosCmd(), () => !IsBusy);

            OnAppearing();
        }

        internal void OnAppearing()
        {
            IsBusy = true;
            // Resetting to null first raises two change notifications, one for the empty list and
            // one for the reloaded list. ToList fixes the membership until the next reload.
            Items = null;
            Items = new ObservableCollection<TBHorasParadas>(Realm.All<TBHorasParadas>().Where(x => x.Usuario == Settings.Usuario).ToList());
            IsBusy = false;
        }

        private async void AlterarCmd(TBHorasParadas ficha)
        {
            IsBusy = true;
            await Application.Current.MainPage.Navigation.PushAsync(new HorasParadas(ficha));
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
                        // This matches every user's sent records, since no Usuario filter applies;
                        // ToList snapshots them before removal.
                        Realm.All<TBHorasParadas>().Where(x => x.StatusImage == "sent.png").ToList().ForEach(x => {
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

        private async Task DeletarCmd(TBHorasParadas ficha)
        {
            IsBusy = true;
            if (await DisplayAlert("Confirmação", "Deseja mesmo deletar?", "Sim", "Não"))
            {
                try
                {
                    // Unlike the machine-hour screens, only the chosen record is removed. If
                    // anything throws inside the transaction, nothing is committed and control
                    // reaches the catch.
                    Realm.Write(() =>
                    {
                        Realm.Remove(ficha);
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
