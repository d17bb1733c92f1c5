/*
 * Sets only the inherited Title to "Sobre" on construction; it adds no state, commands or
 * behavior.
 */
using Xamarin.Forms;
using mibeTec.Services;
using mibeTec.Models;
using Realms;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;


namespace mibeTec.ViewModels
{
    public class SobreViewModel : BaseViewModel
    {
        public SobreViewModel()
        {
            Title = "Sobre";

        }
    }
}
