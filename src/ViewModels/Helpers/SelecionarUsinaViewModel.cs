/*
 * Backs a plant picker over Realm: OnAppearing loads every plant description into
 * SelecionarUsinas, and TBUsinas holds the list shown. Setting UsinaSelecionada narrows TBUsinas
 * to plants with the chosen plant's Codigo; an empty or whitespace choice shows them all.
 */
using System;
using System.Linq;
using mibeTec.Models;
using mibeTec.Services;
using Realms;

namespace mibeTec.ViewModels.Helpers
{
    class SelecionarUsinaViewModel : BaseViewModel
    {
        System.Collections.ObjectModel.ObservableCollection<string> _SelecionarUsinas;
        System.Collections.ObjectModel.ObservableCollection<TBUsinas> _TBUsinas;
        Realm Realm { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<string> SelecionarUsinas
        {

            // Never null: when unset, each read returns a new empty collection that is not stored.
            get => _SelecionarUsinas ?? new System.Collections.ObjectModel.ObservableCollection<string>();
            set { _SelecionarUsinas = value; OnPropertyChanged(nameof(SelecionarUsinas)); }
        }

        public System.Collections.ObjectModel.ObservableCollection<TBUsinas> TBUsinas
        {

            get => _TBUsinas ?? new System.Collections.ObjectModel.ObservableCollection<TBUsinas>();
            set { _TBUsinas = value; OnPropertyChanged(nameof(TBUsinas)); }
        }
        private string usinaSelecionada = "";

        public string UsinaSelecionada
        {

            get => usinaSelecionada;

            set
            {
                // Refilters only on a real change, then raises the change so bindings see the
                // filtered list first.
                if (value != usinaSelecionada)
                {
                    usinaSelecionada = value;
                    FiltrarUsinas();
                    OnPropertyChanged(nameof(UsinaSelecionada));
                }
            }
        }

        public SelecionarUsinaViewModel()
        {
            Title = "Selecionar Usina Agrícola";
            // Each instance opens its own Realm instance with Settings.RealmConfig.
            Realm = Realm.GetInstance(Settings.RealmConfig);
        }

        public void OnAppearing()
        {
            // A call while IsBusy is set returns at once; an exception reading descriptions leaves
            // both lists as they were.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Descriptions feed the picker; FiltrarUsinas then narrows the list to the
                // chosen one.
                var usinas = Realm.All<TBUsinas>()
                    .ToList().Select(x => x.Descricao);
                SelecionarUsinas = new System.Collections.ObjectModel.ObservableCollection<string>(usinas);
                FiltrarUsinas();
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
        /// Clears TBUsinas, then looks up the chosen description's Codigo and loads every plant
        /// with that code. Example: choosing a description held by a plant with Codigo 7 lists all
        /// plants coded 7.
        /// </summary>
        public void FiltrarUsinas()
        {
            IsBusy = true;
            try
            {
                if (string.IsNullOrWhiteSpace(usinaSelecionada))
                {
                    TBUsinas = null;
                    TBUsinas = new System.Collections.ObjectModel.ObservableCollection<TBUsinas>(Realm.All<TBUsinas>());

                    return;

                }
                else
                {
                    TBUsinas = null;
                    // Single throws when the description matches no plant or more than one; the
                    // catch leaves TBUsinas null, which reads as empty.
                    var codigo = Realm.All<TBUsinas>().Where(x => x.Descricao == usinaSelecionada).ToList().Select(x => x.Codigo).Single();
                    TBUsinas = new System.Collections.ObjectModel.ObservableCollection<TBUsinas>(Realm.All<TBUsinas>().Where(x => x.Codigo == codigo));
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
