/*
 * Backs a fleet-picker screen over a Realm database: it lists fleet-type descriptions for a picker
 * and keeps TBFrotas, the visible fleet list, in step with the chosen type and a search text.
 * OnAppearing fills the types and calls FiltrarTBFrotas; after that, changing
 * TiposTBFrotasSelecionado or Filtro reruns FiltrarFrota from its setter. The constructor taking a
 * type name sets Tipo and turns the search box off, and FiltrarTBFrotas then keeps only fleets
 * flagged for that use.
 */
using System;
using System.Linq;
using mibeTec.Helpers;
using mibeTec.Models;
using mibeTec.Services;
using Realms;

namespace mibeTec.ViewModels.Helpers
{
    class SelecionarFrotasViewModel : BaseViewModel
    {
        string _Filtro;
        bool _HabilitaFiltro;
        System.Collections.ObjectModel.ObservableCollection<string> _TiposTBFrotas;
        System.Collections.ObjectModel.ObservableCollection<TBFrotas> _TBFrotas;
        Realm Realm { get; set; }

        /// <summary>
        /// Set only by the one-argument constructor; read by FiltrarTBFrotas to pick a flag column.
        /// </summary>
        string Tipo { get; set; }
        public string Filtro
        {
            get { return _Filtro; }
            set
            {
                // Only a real change refilters, and the list is rebuilt before Filtro's change is
                // raised.
                if (value != _Filtro)
                {
                    _Filtro = value;
                    FiltrarFrota();
                    OnPropertyChanged(nameof(Filtro));
                }
            }
        }

        /// <summary>
        /// Builds the list in two stages: all fleets, or those whose Tipo equals the chosen type's
        /// Codigo, then the in-memory text filter. Any exception stops it, leaving TBFrotas at
        /// whatever was last assigned, which may be null.
        /// </summary>
        public void FiltrarFrota()
        {
            IsBusy = true;
            try
            {
                if (string.IsNullOrWhiteSpace(tiposTBFrotasSelecionado))
                {
                    TBFrotas = null;
                    TBFrotas = new System.Collections.ObjectModel.ObservableCollection<TBFrotas>(Realm.All<TBFrotas>());
                }
                else
                {
                    TBFrotas = null;
                    // Single throws when no type or more than one type has this description; the
                    // catch then leaves TBFrotas null, read as empty.
                    var tipo = Realm.All<TiposFrota>().Where(x => x.Descricao == tiposTBFrotasSelecionado).ToList().Select(x => x.Codigo).Single();
                    TBFrotas = new System.Collections.ObjectModel.ObservableCollection<TBFrotas>(Realm.All<TBFrotas>().Where(x => x.Tipo == tipo));
                }

                if (!string.IsNullOrWhiteSpace(Filtro))
                {
                    // Case and accents are ignored: both sides are lowercased and passed through
                    // RemoveAccents, so "cam" matches "Caminhao 01".
                    TBFrotas = new System.Collections.ObjectModel.ObservableCollection<TBFrotas>(TBFrotas.Where(x => x.Descricao.ToLower().RemoveAccents().Contains(Filtro.ToLower().RemoveAccents())));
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

        public bool HabilitaFiltro
        {
            get => _HabilitaFiltro;
            set
            {
                _HabilitaFiltro = value;
                OnPropertyChanged(nameof(HabilitaFiltro));
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<string> TiposTBFrotas
        {

            // Never null: with no stored list each read gives a fresh empty collection that is not
            // kept.
            get => _TiposTBFrotas ?? new System.Collections.ObjectModel.ObservableCollection<string>();
            set { _TiposTBFrotas = value; OnPropertyChanged(nameof(TiposTBFrotas)); }
        }
        public System.Collections.ObjectModel.ObservableCollection<TBFrotas> TBFrotas
        {

            get => _TBFrotas ?? new System.Collections.ObjectModel.ObservableCollection<TBFrotas>();
            set { _TBFrotas = value; OnPropertyChanged(nameof(TBFrotas)); }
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
                    FiltrarFrota();
                    OnPropertyChanged(nameof(TiposTBFrotasSelecionado));
                }
            }
        }

        /// <summary>
        /// Each instance opens its own Realm from Settings.RealmConfig; Tipo stays null, so
        /// FiltrarTBFrotas lists every fleet.
        /// </summary>
        public SelecionarFrotasViewModel()
        {
            Title = "Selecionar Frota";
            HabilitaFiltro = true;
            Realm = Realm.GetInstance(Settings.RealmConfig);
        }
        public SelecionarFrotasViewModel(string tipo)
        {
            Title = "Selecionar Frota";
            HabilitaFiltro = false;
            Tipo = tipo;
            Realm = Realm.GetInstance(Settings.RealmConfig);
        }

        /// <summary>
        /// The IsBusy check skips a reload while another is running; an exception while reading
        /// types leaves the previous lists.
        /// </summary>
        public void OnAppearing()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                var tipos = Realm.All<TiposFrota>()
                    .ToList().Select(x => x.Descricao);
                TiposTBFrotas = new System.Collections.ObjectModel.ObservableCollection<string>(tipos);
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
        /// A chosen type takes precedence over Tipo, and Filtro is not applied here, unlike in
        /// FiltrarFrota.
        /// </summary>
        public void FiltrarTBFrotas()
        {
            IsBusy = true;
            try
            {
                if (string.IsNullOrWhiteSpace(tiposTBFrotasSelecionado))
                {
                    TBFrotas = null;

                    // For example, Tipo "Reboque" keeps fleets whose Reboque field is "S"; any
                    // other Tipo, null included, keeps all.
                    switch (Tipo)
                    {
                        case "Corte":
                            TBFrotas = new System.Collections.ObjectModel.ObservableCollection<TBFrotas>(Realm.All<TBFrotas>().Where(x => x.Corte == "S"));
                            break;
                        case "Transporte":
                            TBFrotas = new System.Collections.ObjectModel.ObservableCollection<TBFrotas>(Realm.All<TBFrotas>().Where(x => x.Transp == "S"));
                            break;
                        case "Reboque":
                            TBFrotas = new System.Collections.ObjectModel.ObservableCollection<TBFrotas>(Realm.All<TBFrotas>().Where(x => x.Reboque == "S"));
                            break;
                        default:
                            TBFrotas = new System.Collections.ObjectModel.ObservableCollection<TBFrotas>(Realm.All<TBFrotas>());
                            break;
                    }
                    return;

                }
                else
                {
                    TBFrotas = null;
                    // Same lookup as in FiltrarFrota; a missing or repeated description throws and
                    // leaves the list null.
                    var tipo = Realm.All<TiposFrota>().Where(x => x.Descricao == tiposTBFrotasSelecionado).ToList().Select(x => x.Codigo).Single();
                    TBFrotas = new System.Collections.ObjectModel.ObservableCollection<TBFrotas>(Realm.All<TBFrotas>().Where(x => x.Tipo == tipo));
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
