/*
 * Drives the main menu: each command wraps a handler that marks the view model busy, shows a short
 * message, waits briefly and then opens a page, popup or modal on the current main page's
 * navigation. Synchronization is the long path: it checks the local Realm database for open or
 * failed records, logs in through APIServices, uploads five kinds of records, and only when every
 * upload reports zero errors downloads the reference tables before opening a report page. IsBusy
 * is the shared state: handlers set it when they start and clear it when they finish, and every
 * command's can-execute check reads it.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using mibeTec.Services;
using mibeTec.Views;
using Xamarin.Forms.Xaml;
using mibeTec.Models;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Realms;

namespace mibeTec.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// All eleven commands are assigned once in the constructor, and the private setters keep
        /// that assignment fixed for any bindings.
        /// </summary>
        public Command TratosCulturaisCommand { get; private set; }
        public Command HorasMaquinaCommand { get; private set; }
        public Command ProducaoDiariaCommand { get; private set; }
        public Command ConsultadeTratosCulturaisCommand { get; private set; }
        public Command ConsultadeHorasMaquinaCommand { get; private set; }
        public Command ConsultadeHorasParadasCommand { get; private set; }
        public Command ConsultadeEntradasCanaCommand { get; private set; }
        public Command SincronizacaoCommand { get; private set; }
        public Command SairCommand { get; private set; }
        public Command ConsultadeHorasFinalizadasCommand { get; private set; }

        public Command SobreCommand { get; private set; }

        public MenuViewModel()
        {
            // Each can-execute predicate returns false while IsBusy is true, so a bound control
            // can treat the command as unavailable while another handler is still running.
            TratosCulturaisCommand = new Command(() => TratosCulturaisCmd(), () => !IsBusy);
            ProducaoDiariaCommand = new Command(() => ProducaoDiariaCmd(), () => !IsBusy);
            HorasMaquinaCommand = new Command(() => HorasMaquinaCmd(), () => !IsBusy);
            ConsultadeTratosCulturaisCommand = new Command(() => ConsultadeTratosCulturaisCmd(), () => !IsBusy);
            ConsultadeHorasMaquinaCommand = new Command(() => ConsultadeHorasMaquinaCmd(), () => !IsBusy);
            ConsultadeHorasParadasCommand = new Command(() => ConsultadeHorasParadasCmd(), () => !IsBusy);
            ConsultadeEntradasCanaCommand = new Command(() => ConsultadeEntradasCanaCmd(), () => !IsBusy);
            ConsultadeHorasFinalizadasCommand = new Command(() => ConsultadeHorasFinalizadasCmd(), () => !IsBusy);
            SobreCommand = new Command(() => SobreCmd(), () => !IsBusy);
            SincronizacaoCommand = new Command(() => SincronizacaoCmd(), () => !IsBusy);
            SairCommand = new Command(() => SairCmd(), () => !IsBusy);
        }

        public void OnAppearing()
        {
            // Forces a full garbage collection on each call; it reads and changes no view-model
            // state.
            System.GC.Collect();
        }


        /// <summary>
        /// Every page-opening handler follows this shape: raise IsBusy with a generic message,
        /// pause, push a new page instance, then clear IsBusy once the push completes. Being async
        /// void, callers cannot await it or observe its exceptions.
        /// </summary>
        private async void TratosCulturaisCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            // The 500 ms pause leaves the busy message on screen before the page is built.
            await System.Threading.Tasks.Task.Delay(500);

            await Application.Current.MainPage.Navigation.PushAsync(new Views.TratosCulturais());


            IsBusy = false;
        }

        /// <summary>
        /// Same sequence as TratosCulturaisCmd, pushing VerTratosCulturais instead.
        /// </summary>
        public async void ConsultadeTratosCulturaisCmd()
        {
            
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(500);

            await Application.Current.MainPage.Navigation.PushAsync(new Views.VerTratosCulturais());


            IsBusy = false;
        }

        /// <summary>
        /// Same busy sequence, pushing MenuHorasMaquina.
        /// </summary>
        public async void HorasMaquinaCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(500);

            await Application.Current.MainPage.Navigation.PushAsync(new Views.MenuHorasMaquina());

            IsBusy = false;
        }

        public async void ProducaoDiariaCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(500);

            // Opens a Realm instance from the shared Settings.RealmConfig on the calling thread.
            var realm = Realm.GetInstance(Settings.RealmConfig);
            var busca = realm.All<TBChavesEntradaCana>();
            // Only the first stored TBChavesEntradaCana row is used; with an empty table
            // FirstOrDefault yields null, the null-conditional carries it through, and EntradaCana
            // receives a null key.
            var key = busca?.FirstOrDefault()?.Chave;

            await Application.Current.MainPage.Navigation.PushAsync(new Views.EntradaCana(key));

            IsBusy = false;
        }

        /// <summary>
        /// Same busy sequence, pushing VerHorasMaquina.
        /// </summary>
        public async void ConsultadeHorasMaquinaCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(500);

            await Application.Current.MainPage.Navigation.PushAsync(new Views.VerHorasMaquina());

            IsBusy = false;
        }

        /// <summary>
        /// Same busy sequence, pushing VerHorasParadas.
        /// </summary>
        public async void ConsultadeHorasParadasCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(500);

            await Application.Current.MainPage.Navigation.PushAsync(new Views.VerHorasParadas());


            IsBusy = false;
        }
        /// <summary>
        /// Same busy sequence, pushing VerHorasMaquinaFinalizada.
        /// </summary>
        public async void ConsultadeHorasFinalizadasCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(500);


            await Application.Current.MainPage.Navigation.PushAsync(new Views.VerHorasMaquinaFinalizada());

            IsBusy = false;
        }
        /// <summary>
        /// Same busy sequence, pushing VerEntradaCana.
        /// </summary>
        public async void ConsultadeEntradasCanaCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(500);

            await Application.Current.MainPage.Navigation.PushAsync(new Views.VerEntradaCana());

            IsBusy = false;
        }

        public async void SobreCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(500);

            // Sobre is shown as a popup through the Rg.Plugins.Popup navigation extension rather
            // than pushed as a page.
            await Application.Current.MainPage.Navigation.PushPopupAsync(new Views.Sobre());

            IsBusy = false;
        }

        /// <summary>
        /// The order is fixed: local checks, then login, then uploads, then reference downloads,
        /// then the report. Each early exit clears IsBusy before returning.
        /// </summary>
        public async void SincronizacaoCmd()
        {
            IsBusy = true;
            var realm = Realm.GetInstance(Settings.RealmConfig);

            // A TBHorasMaquina row with Aberto true blocks synchronization entirely, and the
            // method returns before any network call.
            if (realm.All<TBHorasMaquina>().Where(x => x.Aberto == true).Count() > 0)
            {
                await DisplayAlert("Erro", "Há um horas máquina aberto. Finalize-o antes de sincronizar.", "ok");
                IsBusy = false;
                return;
            }

            // Rows with the error.png status in any of these four tables only trigger a warning.
            // Answering No stops here, and Yes continues. TBEntradaCana is not part of this check.
            if (realm.All<TBTratosCulturais>().Where(x => x.StatusImage == "error.png").Count() > 0 ||
                realm.All<TBHorasMaquina>().Where(x => x.StatusImage == "error.png").Count() > 0 ||
                realm.All<TBHorasParadas>().Where(x => x.StatusImage == "error.png").Count() > 0 ||
                realm.All<TBFinalizarHorasMaquina>().Where(x => x.StatusImage == "error.png").Count() > 0)
            {
                var confirma = await DisplayAlert("Aviso!", "Existem movimentos com erro deseja prosseguir ?", "Sim", "Não");

                if (!confirma)
                {
                    IsBusy = false;
                    return;
                }
            }

            // The caught exception is kept here so the alert is awaited outside the catch block.
            // The upload phase reuses this variable, and it is still null at that point because a
            // login failure has already returned.
            Exception exceptionInUIThread = null;

            try
            {
                BusyMessage = "Efetuando login...";
                await System.Threading.Tasks.Task.Delay(100);
                // Any exception from Login has its message shown, and the method then stops
                // without uploading anything.
                APIServices.Login(Settings.Usuario, Settings.Senha);
            }
            catch (Exception ex)
            {
                exceptionInUIThread = ex;
            }

            if (exceptionInUIThread != null)
            {
                await DisplayAlert("Erro", exceptionInUIThread.Message, "ok");
                IsBusy = false;
                return;
            }

            try
            {
                try
                {
                    // Counts of saved.png rows are taken before any upload, so the report receives
                    // the totals as they were before sending.
                    var totalHorasMaq = realm.All<TBHorasMaquina>().Where(x => x.StatusImage == "saved.png").Count();
                    var totalTratos = realm.All<TBTratosCulturais>().Where(x => x.StatusImage == "saved.png").Count();
                    var totalHorasMaqf = realm.All<TBFinalizarHorasMaquina>().Where(x => x.StatusImage == "saved.png").Count();
                    var totalHorasParadas = realm.All<TBHorasParadas>().Where(x => x.StatusImage == "saved.png").Count();
                    var totalEntradasCana = realm.All<TBEntradaCana>().Where(x => x.StatusImage == "saved.png").Count();

                    BusyMessage = "Enviando Tratos Culturais...";
                    await System.Threading.Tasks.Task.Delay(100);
                    // Uploads run one after another in this order. Each returns an int error
                    // count, and an exception from any of them skips the remaining uploads and
                    // lands in the catch below.
                    int erroTratos = await APIServices.EnviarTratos();

                    BusyMessage = "Enviando Horas Maquina...";
                    await System.Threading.Tasks.Task.Delay(100);
                    int erroHorasMaq = await APIServices.EnviarHorasMaquina();

                    BusyMessage = "Enviando Horas Maquina Finalizadas...";
                    await System.Threading.Tasks.Task.Delay(100);
                    int erroHorasMaqf = await APIServices.EnviarHorasMaquinaFinalizadas();

                    BusyMessage = "Enviando Horas Paradas...";
                    await System.Threading.Tasks.Task.Delay(100);
                    int erroHorasParadas = await APIServices.EnviarHorasParadas();

                    BusyMessage = "Enviando Produção Diária...";
                    await System.Threading.Tasks.Task.Delay(100);
                    int erroEntradaCana = await APIServices.EnviarEntradaCana();

                    // Any nonzero count skips every reference download and goes straight to the
                    // report. For example, erroTratos = 2 with the other four at 0 opens the
                    // report with (2,0,0,0,0, totals) and loads nothing.
                    if (erroTratos != 0 || erroHorasMaq != 0 || erroHorasMaqf != 0 || erroHorasParadas != 0 || erroEntradaCana != 0)
                    {
                        // The five error counts come first in upload order, followed by the five
                        // totals. The totals begin with totalHorasMaq and then totalTratos, which
                        // is not the order of the error counts.
                        await Application.Current.MainPage.Navigation.PushAsync(new Views.RelatorioSinconizacao(erroTratos, erroHorasMaq, erroHorasMaqf, erroHorasParadas, erroEntradaCana, totalHorasMaq, totalTratos, totalHorasMaqf, totalHorasParadas, totalEntradasCana));

                    }
                    else
                    {

                        // This branch is reached only when all five uploads returned 0. The
                        // thirteen downloads run in sequence, and an exception in one leaves the
                        // later ones unrun.
                        BusyMessage = "Carregando Fundos Agrícolas...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarFundosAgricolas();

                        BusyMessage = "Carregando Talhões...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarTalhao();

                        BusyMessage = "Carregando Eventos...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarEventos();

                        BusyMessage = "Carregando Custo Estoque...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarCustoEstoque();

                        BusyMessage = "Carregando Produtos do Estoque...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarProdutosEstoque();

                        BusyMessage = "Carregando Operadores...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarOperador();

                        BusyMessage = "Carregando Frotas...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarFrotas();

                        BusyMessage = "Carregando Tipos de Operação...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarTiposOperacao();


                        BusyMessage = "Carregando Motivos Horas Paradas...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarMotivo();

                        BusyMessage = "Carregando Produção...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarEntradasCana();

                        BusyMessage = "Carregando Usinas...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarUsinas();

                        BusyMessage = "Carregando Chaves...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarChaves();

                        BusyMessage = "Carregando Chaves de Produção...";
                        await System.Threading.Tasks.Task.Delay(100);
                        await APIServices.CarregarChavesEntradaCana();

              
                        // All five error counts are 0 here, so the report shows zeros next to the
                        // pre-upload totals.
                        await Application.Current.MainPage.Navigation.PushAsync(new Views.RelatorioSinconizacao(erroTratos, erroHorasMaq, erroHorasMaqf, erroHorasParadas, erroEntradaCana, totalHorasMaq, totalTratos, totalHorasMaqf, totalHorasParadas, totalEntradasCana));

                    }
                }
                catch (Exception ex)
                {
                    exceptionInUIThread = ex;
                }

                // An exception during the uploads, the downloads or the opening of the report is
                // shown only by its message, and no report page follows.
                if (exceptionInUIThread != null)
                {
                    await DisplayAlert("Erro", exceptionInUIThread.Message, "ok");
                }
            }
            finally
            {
                // The finally block clears IsBusy even if showing the alert throws.
                IsBusy = false;
            }
            IsBusy = false;
        }

        public async void SairCmd()
        {
            IsBusy = true;

            BusyMessage = "Carregando...";

            await System.Threading.Tasks.Task.Delay(100);


            // Logout is opened as a modal page rather than pushed onto the stack, after a shorter
            // 100 ms pause than the other navigation handlers use.
            await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Logout());

            IsBusy = false;

        }
    }
}
