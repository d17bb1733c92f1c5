using System;
using System.Linq;
using mibeTec.Models;
using mibeTec.Services;
using Realms;

namespace mibeTec.ViewModels.Helpers
{
    /// <summary>
    /// View model for picking a mill by its description.
    /// </summary>
    class SelecionarUsinaViewModel : BaseViewModel
    {
        System.Collections.ObjectModel.ObservableCollection<string> _SelecionarUsinas;
        System.Collections.ObjectModel.ObservableCollection<TBUsinas> _TBUsinas;
        Realm Realm { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<string> SelecionarUsinas
        {

            get => _SelecionarUsinas ?? new System.Collections.ObjectModel.ObservableCollection<string>();
            set { _SelecionarUsinas = value; OnPropertyChanged(nameof(SelecionarUsinas)); }
        }

        public System.Collections.ObjectModel.ObservableCollection<TBUsinas> TBUsinas
        {

            get => _TBUsinas ?? new System.Collections.ObjectModel.ObservableCollection<TBUsinas>();
            set { _TBUsinas = value; OnPropertyChanged(nameof(TBUsinas)); }
        }
        private string tiposTBFrotasSelecionado = "";

        public string TiposTBFrotasSelecionado
        {

            get => tiposTBFrotasSelecionado;

            set
            {
                if (value != tiposTBFrotasSelecionado)
                {
                    tiposTBFrotasSelecionado = value;
                    FiltrarTBFrotas();
                    OnPropertyChanged(nameof(TiposTBFrotasSelecionado));
                }
            }
        }

        public SelecionarUsinaViewModel()
        {
            Title = "Selecionar Usina Agrícola";
            Realm = Realm.GetInstance(Settings.RealmConfig);
        }

        public void OnAppearing()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Descriptions feed the picker; FiltrarTBFrotas then narrows the list to the
                // chosen one.
                var tbfrotas = Realm.All<TBUsinas>()
                    .ToList().Select(x => x.Descricao);
                SelecionarUsinas = new System.Collections.ObjectModel.ObservableCollection<string>(tbfrotas);
                FiltrarTBFrotas();
            }
            catch (System.Exception)
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// With nothing selected shows every mill; otherwise only the mill whose description
        /// matches.
        /// </summary>
        public void FiltrarTBFrotas()
        {
            IsBusy = true;
            try
            {
                if (string.IsNullOrWhiteSpace(tiposTBFrotasSelecionado))
                {
                    // Nulling first forces the binding to see a new collection.
                    TBUsinas = null;
                    TBUsinas = new System.Collections.ObjectModel.ObservableCollection<TBUsinas>(Realm.All<TBUsinas>());

                    return;

                }
                else
                {
                    TBUsinas = null;
                    // Single throws when no mill or more than one shares the description; the
                    // exception is swallowed and the list stays null.
                    var tipo = Realm.All<TBUsinas>().Where(x => x.Descricao == tiposTBFrotasSelecionado).ToList().Select(x => x.Codigo).Single();
                    TBUsinas = new System.Collections.ObjectModel.ObservableCollection<TBUsinas>(Realm.All<TBUsinas>().Where(x => x.Codigo == tipo));
                }
            }
            catch (System.Exception)
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }


}
