using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Realms;
using Rg.Plugins.Popup.Services;
using System.Net.Http;
using ZXing.Net.Mobile.Forms;
using ZXing.Common;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using mibeTec.Entidades;

namespace mibeTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Menu : ContentPage
    {

        /// <summary>
        /// Menu of query screens for the last work order. Every button checks the same flag and
        /// passes the same four user and unit values, so a new screen should keep that pattern.
        /// </summary>
        public Menu()
        {
            InitializeComponent();
            // The flag is read on each click, not when the page is built. A query made after this
            // page opened still unlocks the buttons.
            btnConsultaTratos.Clicked += delegate {
                if (UsuarioLogado.consultouUltimaOS == true) {
                    // The screen gets the stored result of the last query plus the user context.
                    // It does not query again here.
                    this.Navigation.PushAsync(new FormularioConsultaTratos(UsuarioLogado.consultaTrato, UsuarioLogado.IdUnidadeOperacional, UsuarioLogado.IdUsuario, UsuarioLogado.IdMenu, UsuarioLogado.IDParametroConsultaIntegrada));
                } else {
                    // Without a queried order, nothing is pushed and only the warning appears.
                    DisplayAlert("Aviso", "Você não consultou nenhuma OS, possivelmente as informações estão incompletas!! " , "OK");
                }
            };
            btnConsultaHorasMaq.Clicked += delegate {
                if (UsuarioLogado.consultouUltimaOS == true) {
                    this.Navigation.PushAsync(new FormularioConsultaHorasMaq(UsuarioLogado.consultaHorasMaq, UsuarioLogado.IdUnidadeOperacional, UsuarioLogado.IdUsuario, UsuarioLogado.IdMenu, UsuarioLogado.IDParametroConsultaIntegrada));
                } else {
                    DisplayAlert("Aviso", "Você não consultou nenhuma OS, possivelmente as informações estão incompletas!! " , "OK");
                }
            };
            btnConsultaHorasParadas.Clicked += delegate {
                if (UsuarioLogado.consultouUltimaOS == true) {
                    this.Navigation.PushAsync(new FormularioConsultaHorasParadas(UsuarioLogado.consultaHorasParadas, UsuarioLogado.IdUnidadeOperacional, UsuarioLogado.IdUsuario, UsuarioLogado.IdMenu, UsuarioLogado.IDParametroConsultaIntegrada));
                } else {
                    DisplayAlert("Aviso", "Você não consultou nenhuma OS, possivelmente as informações estão incompletas!! " , "OK");
                }
            };
            btnConsultaHorasMaqF.Clicked += delegate {
                if (UsuarioLogado.consultouUltimaOS == true) {
                    // This screen takes the per-employee result consultaHorasMaqFunc, not
                    // consultaHorasMaq, which goes to the machine hours screen.
                    this.Navigation.PushAsync(new FormularioConsultaHorasMaqFuncionario(UsuarioLogado.consultaHorasMaqFunc, UsuarioLogado.IdUnidadeOperacional, UsuarioLogado.IdUsuario, UsuarioLogado.IdMenu, UsuarioLogado.IDParametroConsultaIntegrada));
                } else {
                    DisplayAlert("Aviso", "Você não consultou nenhuma OS, possivelmente as informações estão incompletas!! " , "OK");
                }
            };
            btnConsultaEntradasCana.Clicked += delegate {
                if (UsuarioLogado.consultouUltimaOS == true) {
                    // The field read here is consultaOSEntregasCana, not a consultaEntradasCana
                    // that would match the button's name.
                    this.Navigation.PushAsync(new FormularioConsultaEntregasCana(UsuarioLogado.consultaOSEntregasCana, UsuarioLogado.IdUnidadeOperacional, UsuarioLogado.IdUsuario, UsuarioLogado.IdMenu, UsuarioLogado.IDParametroConsultaIntegrada));
                } else {
                    DisplayAlert("Aviso", "Você não consultou nenhuma OS, possivelmente as informações estão incompletas!! " , "OK");
                }
            };
        }
    }
}
