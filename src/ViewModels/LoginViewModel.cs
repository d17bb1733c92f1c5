/*
 * Signs the user in, then downloads the reference data the app uses, one set at a time in a fixed
 * order, and closes the login modal when all have loaded. BusyMessage is updated and a 100 ms
 * pause runs before each step. A login failure stops everything before any download. A download
 * failure stops the rest of the sequence and leaves the login page open. The command is re-enabled
 * in every case.
 */
using Newtonsoft.Json;
using mibeTec.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace mibeTec.ViewModels
{
    class LoginViewModel : BaseViewModel
    {
        public string Usuario { get; set; } = string.Empty;
        public string Senha { get; set; } = string.Empty;

        public Command LoginCommand { get; private set; }

        public LoginViewModel()
        {
            LoginCommand = new Command(() => LoginCmdAsync(), () => !IsBusy);
        }

        /// <summary>
        /// Two separate try blocks keep a login failure apart from a loading failure; the first
        /// returns early so no data is requested without a successful login.
        /// </summary>
        private async void LoginCmdAsync()
        {
            IsBusy = true;
            try
            {
                BusyMessage = "Efetuando login...";
                await Task.Delay(100);
                // Any exception thrown here ends the command and its message is shown as is.
                APIServices.Login(Usuario, Senha);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro", ex.Message, "ok");
                IsBusy = false;
                return;
            }

            try
            {
                // Each load is awaited in turn, so a later one starts only after the previous one
                // has finished.
                BusyMessage = "Carregando Fundos Agrícolas...";
                await Task.Delay(100);
                await APIServices.CarregarFundosAgricolas();

                BusyMessage = "Carregando Talhões...";
                await Task.Delay(100);
                await APIServices.CarregarTalhao();

                BusyMessage = "Carregando Eventos...";
                await Task.Delay(100);
                await APIServices.CarregarEventos();

                BusyMessage = "Carregando Custo Estoque...";
                await Task.Delay(100);
                await APIServices.CarregarCustoEstoque();

                BusyMessage = "Carregando Produtos do Estoque...";
                await Task.Delay(100);
                await APIServices.CarregarProdutosEstoque();

                BusyMessage = "Carregando Operadores...";
                await Task.Delay(100);
                await APIServices.CarregarOperador();

                BusyMessage = "Carregando Frotas...";
                await Task.Delay(100);
                await APIServices.CarregarFrotas();

                BusyMessage = "Carregando Tipos de Frota...";
                await Task.Delay(100);
                await APIServices.CarregarTipoFrota();

                BusyMessage = "Carregando Tipos de Operação...";
                await Task.Delay(100);
                await APIServices.CarregarTiposOperacao();

                BusyMessage = "Carregando Motivos Horas Paradas...";
                await Task.Delay(100);
                await APIServices.CarregarMotivo();

                BusyMessage = "Carregando Produção...";
                await Task.Delay(100);
                await APIServices.CarregarEntradasCana();

                BusyMessage = "Carregando Usinas...";
                await Task.Delay(100);
                await APIServices.CarregarUsinas();

                BusyMessage = "Carregando Chaves...";
                await Task.Delay(100);
                await APIServices.CarregarChaves();

                BusyMessage = "Carregando Chaves de Produção...";
                await Task.Delay(100);
                await APIServices.CarregarChavesEntradaCana();

                // Reached only if every load succeeded; this closes the login modal.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // Sets loaded before the failure remain; the remaining ones are skipped and the
                // user stays on the login page to try again.
                await DisplayAlert("Erro", ex.Message, "ok");
            }
            finally
            {

                IsBusy = false;
            }
        }
    }
}
