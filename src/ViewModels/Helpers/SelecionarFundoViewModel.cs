using System;
using System.Linq;
using mibeTec.Models;
using mibeTec.Services;
using Realms;

namespace mibeTec.ViewModels.Helpers
{
    /// <summary>
    /// View model for picking a farm fund by its description.
    /// </summary>
    class SelecionarFundoViewModel : BaseViewModel
    {
        System.Collections.ObjectModel.ObservableCollection<string> _SelecionarFundos;
        System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola> _TBFundos;
        Realm Realm { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<string> SelecionarFundos
        {

            get => _SelecionarFundos ?? new System.Collections.ObjectModel.ObservableCollection<string>();
            set { _SelecionarFundos = value; OnPropertyChanged(nameof(SelecionarFundos)); }
        }

        public System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola> TBFundos
        {

            get => _TBFundos ?? new System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola>();
            set { _TBFundos = value; OnPropertyChanged(nameof(TBFundos)); }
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

        public SelecionarFundoViewModel()
        {
            Title = "Selecionar Fundo Agrícola";
            Realm = Realm.GetInstance(Settings.RealmConfig);
        }

        public void OnAppearing()
        {
            // Prevents overlapping loads while a previous one is still marked busy.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Descriptions feed the picker; FiltrarTBFrotas then narrows the list to the
                // chosen one.
                var tbfrotas = Realm.All<TBFundoAgricola>()
                    .ToList().Select(x => x.Descricao);
                SelecionarFundos = new System.Collections.ObjectModel.ObservableCollection<string>(tbfrotas);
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
        /// With nothing selected shows every fund; otherwise only the fund whose description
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
                    TBFundos = null;
                    TBFundos = new System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola>(Realm.All<TBFundoAgricola>());

                    return;

                }
                else
                {
                    TBFundos = null;
                    // Single throws when no fund or more than one shares the description; the
                    // exception is swallowed and the list stays null.
                    var tipo = Realm.All<TBFundoAgricola>().Where(x => x.Descricao == tiposTBFrotasSelecionado).ToList().Select(x => x.Codigo).Single();
                    TBFundos = new System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola>(Realm.All<TBFundoAgricola>().Where(x => x.Codigo == tipo));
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
