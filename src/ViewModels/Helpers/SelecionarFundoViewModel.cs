/*
 * Backs a farm-fund picker over Realm: OnAppearing loads every fund description into
 * SelecionarFundos, and TBFundos holds the fund list shown. Choosing a description through
 * FundoSelecionado narrows TBFundos to the funds sharing that fund's Codigo; an empty choice shows
 * them all.
 */
using System;
using System.Linq;
using mibeTec.Models;
using mibeTec.Services;
using Realms;

namespace mibeTec.ViewModels.Helpers
{
    class SelecionarFundoViewModel : BaseViewModel
    {
        System.Collections.ObjectModel.ObservableCollection<string> _SelecionarFundos;
        System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola> _TBFundos;
        Realm Realm { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<string> SelecionarFundos
        {

            // Getters never return null; an unset list reads as a new empty collection each time,
            // not stored.
            get => _SelecionarFundos ?? new System.Collections.ObjectModel.ObservableCollection<string>();
            set { _SelecionarFundos = value; OnPropertyChanged(nameof(SelecionarFundos)); }
        }

        public System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola> TBFundos
        {

            get => _TBFundos ?? new System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola>();
            set { _TBFundos = value; OnPropertyChanged(nameof(TBFundos)); }
        }
        private string fundoSelecionado = "";

        public string FundoSelecionado
        {

            get => fundoSelecionado;

            set
            {
                // Only a real change refilters; the list is rebuilt before FundoSelecionado's
                // change is raised.
                if (value != fundoSelecionado)
                {
                    fundoSelecionado = value;
                    FiltrarFundos();
                    OnPropertyChanged(nameof(FundoSelecionado));
                }
            }
        }

        public SelecionarFundoViewModel()
        {
            Title = "Selecionar Fundo Agrícola";
            // Opens this view model's own Realm from Settings.RealmConfig; every later query runs
            // on it.
            Realm = Realm.GetInstance(Settings.RealmConfig);
        }

        public void OnAppearing()
        {
            // Skips the load while IsBusy is set; a failure reading descriptions leaves the lists
            // unchanged.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Descriptions feed the picker; FiltrarFundos then narrows the list to the
                // chosen one.
                var fundos = Realm.All<TBFundoAgricola>()
                    .ToList().Select(x => x.Descricao);
                SelecionarFundos = new System.Collections.ObjectModel.ObservableCollection<string>(fundos);
                FiltrarFundos();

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
        /// With a description chosen, it finds that fund's Codigo and then queries every fund with
        /// it, so funds sharing a code all show. Errors are swallowed, and IsBusy is cleared in the
        /// finally block, early return included.
        /// </summary>
        public void FiltrarFundos()
        {
            IsBusy = true;
            try
            {
                if (string.IsNullOrWhiteSpace(fundoSelecionado))
                {
                    TBFundos = null;
                    TBFundos = new System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola>(Realm.All<TBFundoAgricola>());

                    return;

                }
                else
                {
                    TBFundos = null;
                    // Single throws if no fund or several funds have this description; the catch
                    // leaves TBFundos null, read as empty.
                    var codigo = Realm.All<TBFundoAgricola>().Where(x => x.Descricao == fundoSelecionado).ToList().Select(x => x.Codigo).Single();
                    TBFundos = new System.Collections.ObjectModel.ObservableCollection<TBFundoAgricola>(Realm.All<TBFundoAgricola>().Where(x => x.Codigo == codigo));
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
