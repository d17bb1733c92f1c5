/*
 * Logs the user out after checking that the typed user name matches the stored one. It clears the
 * stored token and credentials, resets the login flag, and swaps the current modal for the login
 * page. VoltarCommand closes the modal without changing anything.
 */
using Newtonsoft.Json;
using mibeTec.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace mibeTec.ViewModels
{
    public class LogoutViewModel : BaseViewModel
    {
        public string Usuario { get; set; } = string.Empty;
        public string Senha { get; set; } = string.Empty;
        public Command SairCommand { get; private set; }
        public Command VoltarCommand { get; private set; }

        public LogoutViewModel()
        {
            SairCommand = new Command(() => SairCmd(), () => !IsBusy);
            VoltarCommand = new Command(() => VoltarCmd(), () => !IsBusy);
        }

        public async void SairCmd()
        {
            IsBusy = true;
            // Exact, case-sensitive match; an empty entry fails whenever a user is stored.
            if (Usuario != Settings.Usuario)
            {
                await DisplayAlert("Erro!", "Usúario incorreto ou vazio.", "ok");
                IsBusy = false;
                return;
            }

            BusyMessage = "Saindo...";
            await Task.Delay(500);
            Settings.Token = "";
            Settings.Usuario = "";
            Settings.Senha = "";
            Settings.FezLogin = false;
            // The current modal is closed before the login page is pushed, so the login page
            // replaces it.
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new mibeTec.Views.Login());
            IsBusy = false;
        }

        public async void VoltarCmd()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
