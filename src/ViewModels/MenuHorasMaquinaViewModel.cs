/*
 * Menu actions for machine hours. Each command opens Realm, counts TBHorasMaquina records marked
 * Aberto and then picks which page to push. Starting new machine hours requires that no record is
 * open. Finishing machine hours and logging stopped hours both require an open record and pass its
 * NumeroLancamento to the page they open. Every command sets IsBusy and waits 500 ms before
 * querying.
 */
using mibeTec.Models;
using mibeTec.Services;
using mibeTec.Views;
using Realms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace mibeTec.ViewModels
{
    public class MenuHorasMaquinaViewModel : BaseViewModel
    {
        public Command HorasMaquinaCommand { get; private set; }
        public Command HorasParadasCommand { get; private set; }
        public Command FinalizarHorasMaquinaCommand { get; private set; }

        public MenuHorasMaquinaViewModel()
        {
            HorasMaquinaCommand = new Command(() => HorasMaquinaCmd(), () => !IsBusy);
            HorasParadasCommand = new Command(() => HorasParadasCmd(), () => !IsBusy);
            FinalizarHorasMaquinaCommand = new Command(() => FinalizarHorasMaquinaCmd(), () => !IsBusy);
        }

        public void OnAppearing()
        {
            // Forces a garbage collection each time the menu appears.
            GC.Collect();
        }

        /// <summary>
        /// Only one open machine-hours record is allowed, so this refuses to start another while
        /// one exists.
        /// </summary>
        public async void HorasMaquinaCmd()
        {
            IsBusy = true;
            BusyMessage = "Carregando...";
            await Task.Delay(500);
            var realm = Realm.GetInstance(Settings.RealmConfig);
            var envios = realm.All<TBHorasMaquina>().Where(x => x.Aberto == true).Count();
            if (envios != 0)
            {
                await DisplayAlert("Erro", "Há um horas máquina aberto. Finalize-o antes de abrir um novo.", "ok");
                IsBusy = false;
                return;
            }
            // Uses the first stored key. If no keys have been downloaded, the form opens without
            // one and refuses to save.
            var chave = realm.All<TBChaves>().ToList().FirstOrDefault()?.Chave;
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new HorasMaquina(chave));
            IsBusy = false;
        }

        public async void FinalizarHorasMaquinaCmd()
        {
            IsBusy = true;
            BusyMessage = "Carregando...";
            await Task.Delay(500);
            var realm = Realm.GetInstance(Settings.RealmConfig);
            var envios = realm.All<TBHorasMaquina>().Where(x => x.Aberto == true).Count();
            if (envios == 0)
            {
                await DisplayAlert("Erro", "Sem horas máquina aberto.", "ok");
                IsBusy = false;
                return;
            }
            // First cannot fail here because the count above is non-zero; if several records are
            // open, the first one returned by the query is used.
            var numeroLancamento = realm.All<TBHorasMaquina>().Where(x => x.Aberto == true).First().NumeroLancamento;
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new FinalizarHorasMaquina(numeroLancamento));
            IsBusy = false;
        }

        /// <summary>
        /// Stopped hours are tied to the open machine-hours record, so with none open the page is
        /// not shown.
        /// </summary>
        public async void HorasParadasCmd()
        {
            IsBusy = true;
            BusyMessage = "Carregando...";
            await Task.Delay(500);
            var realm = Realm.GetInstance(Settings.RealmConfig);
            var envios = realm.All<TBHorasMaquina>().Where(x => x.Aberto == true).Count();
            if (envios == 0)
            {
                await DisplayAlert("Erro", "Sem horas máquina aberto.", "ok");
                IsBusy = false;
                return;
            }
            // Same lookup as in FinalizarHorasMaquinaCmd: the open record's launch number becomes
            // the key of the new stopped-hours entry.
            var numeroLancamento = realm.All<TBHorasMaquina>().Where(x => x.Aberto == true).First().NumeroLancamento;
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new HorasParadas(numeroLancamento));
            IsBusy = false;
        }
    }
}
