/*
 * Backs a form that records one cane entry in a local Realm database by wrapping a single
 * TBEntradaCana, whose fields every bound property reads and writes, raising a change notification
 * on each set. One constructor starts a blank entry for a given key, and the other loads an
 * existing entry for editing. Both call Init, which opens the Realm, builds the commands and loads
 * the farm, mill, plot and fleet description lists. Farm, mill and fleet values come from modal
 * picker pages whose selection events fill the fields; a fleet can also come from a scanned QR
 * code that is looked up by its code. Saving takes two steps: SalvarCmd validates and reveals the
 * confirm button, then BtnConfirmarCmd validates again, writes the entry inside one Realm
 * transaction and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Realms;

using mibeTec.Models;
using System.Globalization;
using mibeTec.Services;

namespace mibeTec.ViewModels
{
    class EntradaCanaViewModel : BaseViewModel
    {
        /// <summary>
        /// Working record behind every bound property. Nothing reaches the database until
        /// BtnConfirmarCmd adds it.
        /// </summary>
        TBEntradaCana _TBEntradaCana;
        /// <summary>
        /// Set only by the edit constructor to the object passed in. On confirm, this stored object
        /// is removed and _TBEntradaCana is added in its place.
        /// </summary>
        private readonly TBEntradaCana _AntigoTBEntradaCana;

        /// <summary>
        /// Chooses the save path in BtnConfirmarCmd. When true, the old entry is replaced; when
        /// false, a new entry is added and its key record is deleted.
        /// </summary>
        readonly bool Edicao;
        /// <summary>
        /// Description strings filled once by Init. The index setters map picker positions back
        /// into these lists.
        /// </summary>
        public List<string> _ListaFundoAgricola;
        public List<string> _ListaUsina;
        /// <summary>
        /// Starts as every plot from Init and is narrowed to the chosen farm's plots whenever a
        /// farm is picked. Its setter notifies only when a different list instance is assigned.
        /// </summary>
        List<string> _ListaTalhao;

        bool _InseriuFoto;
        private bool _Enviado;
        private bool _PickedFundo;
        private bool _btnIsvisible;

        public List<string> ListaFundoAgricola => _ListaFundoAgricola;
        public List<string> ListaUsina => _ListaUsina;
        public List<string> ListaTalhao
        {
            get => _ListaTalhao;
            set
            {
                if (_ListaTalhao != value)
                {
                    _ListaTalhao = value;
                    OnPropertyChanged(nameof(ListaTalhao));
                }
               
            }
        }
        public List<string> ListaFrota { get; private set; }

        public Command SelecionarFundoCommand { get; private set; }
        public Command SelecionarUsinaCommand { get; private set; }
        public Command SelecionarFrotacCommand { get; private set; }
        public Command SelecionarFrotarCommand { get; private set; }
        public Command SelecionarFrotatCommand { get; private set; }
        public Command LerFrotacCommand { get; private set; }
        public Command LerFrotarCommand { get; private set; }
        public Command LerFrotatCommand { get; private set; }
        public Command InserirFotoCommand { get; private set; }
        public Command BtnConfirmarCommand { get; private set; }
        public Command SalvarCommand { get; private set; }
        /// <summary>
        /// Opened by Init from Settings.RealmConfig and used for every lookup and for the final
        /// write.
        /// </summary>
        Realm Realm { get; set; }

        /// <summary>
        /// Starts a blank entry numbered with chave and dated now. The three fleet fields hold
        /// placeholder text, which ValidaCampos treats the same as an empty fleet.
        /// </summary>
        public EntradaCanaViewModel(string chave)
        {
            _TBEntradaCana = new TBEntradaCana()
            {
                Data = DateTime.Now,
                Numero = chave,
                Frotac = "Clique para selecionar",
                Frotar = "Clique para selecionar",
                Frotat = "Clique para selecionar",
            };
            Enviado = false;
            Edicao = false;
            // Only a new entry takes the current user name here; the edit constructor does not set
            // Usuario.
            Usuario = Settings.Username;
            InseriuFoto = false;
            Init();
        }
        /// <summary>
        /// Opens an existing entry. An entry whose StatusImage is sent.png counts as sent, and
        /// saving it later only closes the page.
        /// </summary>
        public EntradaCanaViewModel(TBEntradaCana ficha)
        {
            _AntigoTBEntradaCana = ficha;
            _TBEntradaCana = new TBEntradaCana(ficha);
            Enviado = (ficha.StatusImage == "sent.png");
            Edicao = true;
            // Init must run before the index lookups below, because it loads the lists they
            // search.
            Init();

            // Setting the farm index runs that setter, which narrows ListaTalhao to this farm's
            // plots, so the plot index below is found in the narrowed list. If the farm is not in
            // the list, FindIndex gives -1, which equals the field's start value, so the setter
            // does nothing.
            FundoAgricolaIndice = ListaFundoAgricola.FindIndex(x => x == FundoAgricola);
            UsinaIndice = ListaUsina.FindIndex(x => x == Usinadesc);
            TalhaoIndice = ListaTalhao.FindIndex(x => x == Talhao);

            // These index setters only store the position for the pickers. They never change
            // Frotac, Frotar, Frotat or Usina.
            FrotacIndice = ListaFrota.FindIndex(x => x == Frotac);
            FrotarIndice = ListaFrota.FindIndex(x => x == Frotar);
            FrotatIndice = ListaFrota.FindIndex(x => x == Frotat);

            // Usinadesc is reloaded from the mill whose code matches the stored Usina, after its
            // earlier value has already been used to find UsinaIndice.
            Usinadesc = Realm.All<TBUsinas>().Where(x => x.Codigo == Usina).FirstOrDefault().Descricao;
            // The photo flag follows whether the record already holds photo text.
            InseriuFoto = !String.IsNullOrWhiteSpace(_TBEntradaCana.Foto);

        }
        private void Init()
        {
            // The confirm button stays hidden until SalvarCmd validates the form.
            btnIsvisible = false;

            Realm = Realms.Realm.GetInstance(Settings.RealmConfig);

            // Each command reports itself unavailable while IsBusy is true.
            SelecionarFundoCommand = new Command(() => SelecionarFundoCmd(), () => !IsBusy);
            SelecionarUsinaCommand = new Command(() => SelecionarUsinaCmd(), () => !IsBusy);
            SelecionarFrotacCommand = new Command(() => SelecionarFrotacCmd(), () => !IsBusy);
            SelecionarFrotarCommand = new Command(() => SelecionarFrotarCmd(), () => !IsBusy);
            SelecionarFrotatCommand = new Command(() => SelecionarFrotatCmd(), () => !IsBusy);
            LerFrotacCommand = new Command(() => LerFrotacCmd(), () => !IsBusy);
            LerFrotarCommand = new Command(() => LerFrotarCmd(), () => !IsBusy);
            LerFrotatCommand = new Command(() => LerFrotatCmd(), () => !IsBusy);
            InserirFotoCommand = new Command(() => InserirFotoCmd(), () => !IsBusy);

            SalvarCommand = new Command(() => SalvarCmd(), () => !IsBusy);
            BtnConfirmarCommand = new Command(() => BtnConfirmarCmd(), () => !IsBusy);

            // Each query is materialized with ToList before projecting to descriptions, so the
            // lists hold plain strings. Pickers bind to these lists, and the index setters turn a
            // position back into a description.
            _ListaFundoAgricola = Realm.All<TBFundoAgricola>().ToList().Select(x => x.Descricao).ToList();
            _ListaUsina = Realm.All<TBUsinas>().ToList().Select(x => x.Descricao).ToList();
            ListaTalhao = Realm.All<TBTalhoes>().ToList().Select(x => x.Descricao).ToList();
            ListaFrota = Realm.All<TBFrotas>().ToList().Select(x => x.Descricao).ToList();
        }
        /// <summary>
        /// First save step. After a successful check it only reveals the confirm button; nothing is
        /// written here. An entry that was already sent just closes the page.
        /// </summary>
        private async void SalvarCmd()
        {
            IsBusy = true;

            if (Enviado)
            {
                await Application.Current.MainPage.Navigation.PopAsync();
                return;
            }

            if (await ValidaCampos())
            {
                btnIsvisible = true;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Second save step, run from the confirm button. It checks the fields again, so any change
        /// made after SalvarCmd is still validated.
        /// </summary>
        private async void BtnConfirmarCmd()
        {
            IsBusy = true;

            if (Enviado)
            {
                await Application.Current.MainPage.Navigation.PopAsync();
                return;
            }

            if (await ValidaCampos())
            {
                try
                {

                    // The record is marked saved with empty error text before it is stored, which
                    // also clears any earlier error that HasError reported.
                    _TBEntradaCana.StatusImage = "saved.png";
                    _TBEntradaCana.ErrorMessage = "";

                    // Both changes run in one Realm write transaction, so an exception thrown
                    // inside leaves neither change applied and ends up in the catch below.
                    Realm.Write(() =>
                    {
                        if (Edicao)
                        {
                            // Editing removes the stored original first and then adds the working
                            // record in its place. The false argument asks Add not to update an
                            // existing object.
                            Realm.Remove(_AntigoTBEntradaCana);

                            Realm.Add(_TBEntradaCana, false);

                        }
                        else
                        {
                            Realm.Add(_TBEntradaCana, false);

                            // A new entry consumes its key: the TBChavesEntradaCana whose Chave
                            // equals this entry's number is deleted. If there is none, nothing
                            // else is removed.
                            TBChavesEntradaCana tbcha = Realm.All<TBChavesEntradaCana>()
                                            .Where(x => x.Chave == _TBEntradaCana.Numero)
                                            .FirstOrDefault();

                            if ( tbcha != null)
                            {
                                Realm.Remove(tbcha);
                            }
                        }
                    });

                    // The page closes only after the user dismisses the success alert.
                    await DisplayAlert("Sucesso", "Dados salvos com Sucesso!", "ok");
                    await Application.Current.MainPage.Navigation.PopAsync();

                }
                catch (Exception ex)
                {
                    // On failure the page stays open with the entered values, so the user can try
                    // again.
                    Console.WriteLine(ex.Message);

                    await DisplayAlert("Erro", "Ocorreu um erro, tente novamente.", "ok");
                    IsBusy = false;
                }
            }

            IsBusy = false;

        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, showing one alert and
        /// clearing IsBusy before returning false. Quantities are strings parsed with the en-US
        /// culture, so a period is the decimal separator.
        /// </summary>
        private async Task<bool> ValidaCampos()
        {

            // FundoAgricola holds the farm's description, not its code, while Usina below holds
            // the mill's code.
            if (string.IsNullOrEmpty(FundoAgricola))
            {
                await DisplayAlert("Erro", "Necessário selecionar o Fundo Agrícola.", "ok");
                IsBusy = false;

                return false;
            }

            if (String.IsNullOrWhiteSpace(Talhao))
            {
                await DisplayAlert("Erro", "Necessário informar o Talhao.", "ok");
                IsBusy = false;

                return false;
            }

            if (String.IsNullOrWhiteSpace(Usina))
            {
                await DisplayAlert("Erro", "Necessário informar a Usina.", "ok");
                IsBusy = false;

                return false;
            }

            if (String.IsNullOrWhiteSpace(Quantidade))
            {
                await DisplayAlert("Erro", "Necessário informar a Quantidade.", "ok");
                IsBusy = false;

                return false;
            }

            if (String.IsNullOrWhiteSpace(Quantidadec))
            {
                await DisplayAlert("Erro", "Necessário informar a Quantidade de Corte.", "ok");
                IsBusy = false;

                return false;
            }

            decimal Quantidadeaux, Quantidadecaux, Quantidaderaux, Quantidadetaux;
            CultureInfo ci = CultureInfo.GetCultureInfo("en-US");
            Quantidadeaux = decimal.Parse(Quantidade, ci);
            Quantidadecaux = decimal.Parse(Quantidadec, ci);

            // No stage quantity may exceed the total. With Quantidade 100, a cut of 100 passes and
            // a cut of 120 is rejected. Equal values pass, and that is what the Quantidade setter
            // produces by copying the total into all three stages.
            if (Quantidadecaux > Quantidadeaux )
            {
                await DisplayAlert("Erro", "Quantidade de Corte deve ser menor ou igual à Quantidade da Usina.", "ok");
                IsBusy = false;

                return false;
            }

            // The placeholder set by the new-entry constructor counts as no fleet chosen.
            if (String.IsNullOrWhiteSpace(Frotac) || Frotac == "Clique para selecionar")
            {
                await DisplayAlert("Erro", "Necessário informar a Frota de Corte.", "ok");
                IsBusy = false;

                return false;
            }

            if (String.IsNullOrWhiteSpace(Quantidader))
            {
                await DisplayAlert("Erro", "Necessário informar a Quantidade de Reboque.", "ok");
                IsBusy = false;

                return false;
            }

            // Each stage quantity is parsed only after its own presence check, and it is compared
            // against the total parsed above.
            Quantidaderaux = decimal.Parse(Quantidader, ci);

            if (Quantidaderaux > Quantidadeaux)
            {
                await DisplayAlert("Erro", "Quantidade de Reboque deve ser menor ou igual à Quantidade da Usina.", "ok");
                IsBusy = false;

                return false;
            }

            if (String.IsNullOrWhiteSpace(Frotar) || Frotar== "Clique para selecionar")
            {
                await DisplayAlert("Erro", "Necessário informar a Frota de Reboque.", "ok");
                IsBusy = false;

                return false;
            }

            if (String.IsNullOrWhiteSpace(Quantidadet))
            {
                await DisplayAlert("Erro", "Necessário informar a Quantidade de Transporte.", "ok");
                IsBusy = false;

                return false;
            }

             Quantidadetaux = decimal.Parse(Quantidadet, ci);

            if (Quantidadetaux > Quantidadeaux)
            {
                await DisplayAlert("Erro", "Quantidade de Transporte deve ser menor ou igual à Quantidade da Usina.", "ok");
                IsBusy = false;

                return false;
            }

            if (String.IsNullOrWhiteSpace(Frotat) || Frotat == "Clique para selecionar")
            {
                await DisplayAlert("Erro", "Necessário informar a Frota de Transporte.", "ok");
                IsBusy = false;

                return false;
            }

            // Km is checked only for presence; it is not parsed.
            if (String.IsNullOrWhiteSpace(Km))
            {
                await DisplayAlert("Erro", "Necessário informar o Km Percorrido.", "ok");
                IsBusy = false;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the farm picker modally and subscribes to its selection event once the push has
        /// completed. IsBusy is true only while the push runs.
        /// </summary>
        private async void SelecionarFundoCmd()
        {
            IsBusy = true;
            Views.Helpers.SelecionarFundoPage SelecionarFundoPage = new Views.Helpers.SelecionarFundoPage();
            await Application.Current.MainPage.Navigation.PushModalAsync(SelecionarFundoPage);
            SelecionarFundoPage.EscolheuFundo += EscolheuFundo;
            IsBusy = false;
        }
        /// <summary>
        /// Handles a tap on the farm picker. The tapped farm's description goes into both
        /// FundoAgricola and Fundodesc. Its code is then looked up again by that description to
        /// find the farm's plots, whose Fundo field holds the farm code.
        /// </summary>
        void EscolheuFundo(object sender, EventArgs e)
        {
            TBFundoAgricola fundoAgricola = ((ItemTappedEventArgs)e).Item as TBFundoAgricola;
            FundoAgricola = fundoAgricola.Descricao;
            Fundodesc = FundoAgricola;

            string fundo = Realm.All<TBFundoAgricola>().Where(x => x.Descricao == FundoAgricola).First().Codigo;
            List<TBTalhoes> talhoes = Realm.All<TBTalhoes>().Where(x => x.Fundo == fundo).ToList();

            // PickedFundo is true only when the chosen farm has plots. Otherwise the plot list is
            // emptied so no plot from another farm can be picked. A plot picked before is dropped.
            Talhao = null;
            if ( talhoes.Count > 0)
            {
                ListaTalhao = talhoes.Select(x => x.Descricao).ToList();
                PickedFundo = true;
            }
            else
            {
                ListaTalhao = new List<string>();
                PickedFundo = false;
            }

        }


        /// <summary>
        /// Same pattern as the farm picker, applied to mills.
        /// </summary>
        private async void SelecionarUsinaCmd()
        {
            IsBusy = true;
            Views.Helpers.SelecionarUsinaPage SelecionarUsinaPage = new Views.Helpers.SelecionarUsinaPage();
            await Application.Current.MainPage.Navigation.PushModalAsync(SelecionarUsinaPage);
            SelecionarUsinaPage.EscolheuUsina += EscolheuUsina;
            IsBusy = false;
        }
        /// <summary>
        /// Stores the mill code in Usina, which validation checks, and the mill's description in
        /// Usinadesc for display. UsinaIndice is left unchanged.
        /// </summary>
        void EscolheuUsina(object sender, EventArgs e)
        {
            TBUsinas usina = ((ItemTappedEventArgs)e).Item as TBUsinas;
            Usina = usina.Codigo;
            Usinadesc = usina.Descricao;
           
            
        }

        //Frotac
        private async void SelecionarFrotacCmd()
        {
            // Fleet picker for the cut stage. The three fleet picker commands differ only in the
            // stage text passed to the shared fleet page and in the handler they subscribe.
            IsBusy = true;
            Views.Helpers.SelecionarFrotaPage SelecionarFrotaPage = new Views.Helpers.SelecionarFrotaPage("Corte");
            await Application.Current.MainPage.Navigation.PushModalAsync(SelecionarFrotaPage);
            SelecionarFrotaPage.EscolheuFrota += EscolheuFrotac;
            IsBusy = false;
        }
        void EscolheuFrotac(object sender, EventArgs e)
        {
            // Fleet fields store the fleet's description, not its code.
            TBFrotas frota = ((ItemTappedEventArgs)e).Item as TBFrotas;
            Frotac = frota.Descricao;

        }

        /// <summary>
        /// Fills the cut fleet from a scanned QR code that holds a fleet code. An empty result
        /// returns without any change. A code with no matching fleet makes FirstOrDefault return
        /// null, and the exception raised on Descricao is what shows the invalid QR alert. These
        /// scan commands leave IsBusy untouched.
        /// </summary>
        private async void LerFrotacCmd()
        {
            string FrotacCodigo = await Services.APIServices.QRCodeService.ReadQRCode();

            if (FrotacCodigo == "")
                return;
            try
            {
                Frotac = Realm.All<TBFrotas>().Where(x => x.Codigo == FrotacCodigo).FirstOrDefault().Descricao;
            }
            catch
            {
                await DisplayAlert("Erro", "QR inválido ou ilegível.", "ok");
            }

        }

        //Frotar
        private async void SelecionarFrotarCmd()
        {
            IsBusy = true;
            // Same as the cut stage, with Reboque passed to the fleet page.
            Views.Helpers.SelecionarFrotaPage SelecionarFrotaPage = new Views.Helpers.SelecionarFrotaPage("Reboque");
            await Application.Current.MainPage.Navigation.PushModalAsync(SelecionarFrotaPage);
            SelecionarFrotaPage.EscolheuFrota += EscolheuFrotar;
            IsBusy = false;
        }
        void EscolheuFrotar(object sender, EventArgs e)
        {
            TBFrotas frota = ((ItemTappedEventArgs)e).Item as TBFrotas;
            Frotar = frota.Descricao;

        }

        private async void LerFrotarCmd()
        {
            // Same lookup as LerFrotacCmd, filling the trailer fleet.
            string FrotarCodigo = await Services.APIServices.QRCodeService.ReadQRCode();

            if (FrotarCodigo == "")
                return;
            try
            {
                Frotar = Realm.All<TBFrotas>().Where(x => x.Codigo == FrotarCodigo).FirstOrDefault().Descricao;
            }
            catch
            {
                await DisplayAlert("Erro", "QR inválido ou ilegível.", "ok");
            }

        }

        //Frotat
        private async void SelecionarFrotatCmd()
        {
            IsBusy = true;
            // Same as the cut stage, with Transporte passed to the fleet page.
            Views.Helpers.SelecionarFrotaPage SelecionarFrotaPage = new Views.Helpers.SelecionarFrotaPage("Transporte");
            await Application.Current.MainPage.Navigation.PushModalAsync(SelecionarFrotaPage);
            SelecionarFrotaPage.EscolheuFrota += EscolheuFrotat;
            IsBusy = false;
        }
        void EscolheuFrotat(object sender, EventArgs e)
        {
            TBFrotas frota = ((ItemTappedEventArgs)e).Item as TBFrotas;
            Frotat = frota.Descricao;

        }

        private async void LerFrotatCmd()
        {
            // Same lookup as LerFrotacCmd, filling the transport fleet.
            string FrotatCodigo = await Services.APIServices.QRCodeService.ReadQRCode();

            if (FrotatCodigo == "")
                return;
            try
            {
                Frotat = Realm.All<TBFrotas>().Where(x => x.Codigo == FrotatCodigo).FirstOrDefault().Descricao;
            }
            catch
            {
                await DisplayAlert("Erro", "QR inválido ou ilegível.", "ok");
            }

        }

        /// <summary>
        /// Lets the user take or pick a photo and stores it on the record as the Base64 text
        /// returned by MediaService. Cancelling the sheet matches neither option, so nothing
        /// changes. A failed capture or pick shows an alert and keeps any earlier photo.
        /// </summary>
        private async  void InserirFotoCmd()
        {
            MediaService mediaService = new MediaService();
            string acao = await DisplayActionSheet("Selecionar foto", "Cancelar", null,
                new string[] { "Câmera", "Galeria" });

            try
            {
                if (acao == "Câmera")
                {
                    if (await mediaService.TakePhoto())
                    {
                        Foto = mediaService.ToBase64();
                        InseriuFoto = true;
                    }
                    else

                        await DisplayAlert("Erro", "Não foi possível carregar imagem.", "ok");
                }
                else if(acao == "Galeria")
                {
                    if (await mediaService.PickPhoto())
                    {
                        Foto = mediaService.ToBase64();
                        InseriuFoto = true;
                    }
                    else
                        await DisplayAlert("Erro", "Não foi possível carregar imagem.", "ok");

                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Erro", e.Message, "ok");
            }
        }
       
        public DateTime Data
        {
            // The record's date is exposed in local time through LocalDateTime.
            get => _TBEntradaCana.Data.LocalDateTime;
            set
            {
                _TBEntradaCana.Data = value;
                OnPropertyChanged(nameof(Data));
            }
        }
        /// <summary>
        /// Holds the farm description, which both the farm index setter and EscolheuFundo use to
        /// look up the farm code.
        /// </summary>
        public string FundoAgricola
        {
            get => _TBEntradaCana.Fundo;
            set
            {
                _TBEntradaCana.Fundo = value;
                OnPropertyChanged(nameof(FundoAgricola));
            }
        }

        public string Fundodesc
        {
            get => _TBEntradaCana.Fundodesc;
            set
            {
                _TBEntradaCana.Fundodesc = value;
                OnPropertyChanged(nameof(Fundodesc));
            }
        }
        public string Talhao
        {
            get => _TBEntradaCana.Talhao;
            set
            {
                _TBEntradaCana.Talhao = value;
                OnPropertyChanged(nameof(Talhao));
            }
        }

        public string Usina
        {
            get => _TBEntradaCana.Usina;
            set
            {
                _TBEntradaCana.Usina = value;
                OnPropertyChanged(nameof(Usina));
            }
        }

        public string Usinadesc
        {
            get => _TBEntradaCana.Usinadesc;
            set
            {
                _TBEntradaCana.Usinadesc = value;
                OnPropertyChanged(nameof(Usinadesc));
            }
        }
        public string Usuario
        {
            get => _TBEntradaCana.Username;
            set
            {
                _TBEntradaCana.Username = value;
                OnPropertyChanged(nameof(Usuario));
            }
        }

        public string Quantidade
        {
            get => _TBEntradaCana.Quantidade;
            set
            {
                if (_TBEntradaCana.Quantidade == value)
                    return;
                _TBEntradaCana.Quantidade = value;
                OnPropertyChanged(nameof(Quantidade));
                // Typing a total overwrites the cut, trailer and transport quantities with the
                // same value. A stage figure that differs must therefore be entered after the
                // total, or it is lost. Setting the same total again changes nothing.
                Quantidadec = value;
                Quantidader = value;
                Quantidadet = value;

            }
        }

        public string Quantidadec
        {
            get => _TBEntradaCana.Quantidadec;
            set
            {
                _TBEntradaCana.Quantidadec = value;
                OnPropertyChanged(nameof(Quantidadec));
            }
        }

        public string Frotac
        {
            get => _TBEntradaCana.Frotac;
            set
            {
                _TBEntradaCana.Frotac = value;
                OnPropertyChanged(nameof(Frotac));
            }
        }

        public string Quantidader
        {
            get => _TBEntradaCana.Quantidader;
            set
            {
                _TBEntradaCana.Quantidader = value;
                OnPropertyChanged(nameof(Quantidader));
            }
        }

        public string Frotar
        {
            get => _TBEntradaCana.Frotar;
            set
            {
                _TBEntradaCana.Frotar = value;
                OnPropertyChanged(nameof(Frotar));
            }
        }

        public string Quantidadet
        {
            get => _TBEntradaCana.Quantidadet;
            set
            {
                _TBEntradaCana.Quantidadet = value;
                OnPropertyChanged(nameof(Quantidadet));
            }
        }

        public string Frotat
        {
            get => _TBEntradaCana.Frotat;
            set
            {
                _TBEntradaCana.Frotat = value;
                OnPropertyChanged(nameof(Frotat));
            }
        }
        public string Km
        {
            get => _TBEntradaCana.Km;
            set
            {
                _TBEntradaCana.Km = value;
                OnPropertyChanged(nameof(Km));
            }
        }

        /// <summary>
        /// A value of -1 means no farm is chosen, matching what FindIndex returns for a value that
        /// is not in the list.
        /// </summary>
        int _FundoAgricolaIndice = -1;
        /// <summary>
        /// Handles farm selection made through the picker. It repeats EscolheuFundo's lookup of the
        /// farm's plots but keeps the current Talhao. Keeping it lets the edit constructor still
        /// find the stored plot when it sets TalhaoIndice.
        /// </summary>
        public int FundoAgricolaIndice
        {
            get => _FundoAgricolaIndice;
            set
            {
                if (_FundoAgricolaIndice != value)
                {
                    _FundoAgricolaIndice = value;
                    OnPropertyChanged(nameof(FundoAgricolaIndice));
                    FundoAgricola = ListaFundoAgricola[_FundoAgricolaIndice];

                    string fundo = Realm.All<TBFundoAgricola>().Where(x => x.Descricao == FundoAgricola).First().Codigo;

                    Fundodesc = FundoAgricola;

                    List<TBTalhoes> talhoes = Realm.All<TBTalhoes>().Where(x => x.Fundo == fundo).ToList();

                    if (talhoes.Count > 0)
                    {
                        ListaTalhao = talhoes.Select(x => x.Descricao).ToList();
                       
                        PickedFundo = true;
                    }
                    else
                    {
                        ListaTalhao = new List<string>();
                        PickedFundo = false;
                    }
                }
            }
        }
        int _TalhaoIndice = -1;
        /// <summary>
        /// Maps a plot picker position into Talhao. A position of -1 leaves the current plot as it
        /// is.
        /// </summary>
        public int TalhaoIndice
        {
            get => _TalhaoIndice;
            set
            {
                if (_TalhaoIndice != value)
                {
                    _TalhaoIndice = value;
                    OnPropertyChanged(nameof(TalhaoIndice));

                    if (_TalhaoIndice != -1)
                        Talhao = ListaTalhao[_TalhaoIndice];

                }
            }
        }

        public string Foto
        {
            get => _TBEntradaCana.Foto;
            set
            {
                _TBEntradaCana.Foto = value;
                OnPropertyChanged(nameof(Foto));
            }
        }
        /// <summary>
        /// UI flag set when a photo is stored. The edit constructor derives it from existing photo
        /// text.
        /// </summary>
        public bool InseriuFoto
        {
            get => _InseriuFoto;
            set
            {
                _InseriuFoto = value;
                OnPropertyChanged(nameof(InseriuFoto));
            }
        }
        int _UsinaIndice = -1;
        /// <summary>
        /// Only records the mill picker position; this setter does not change Usina or Usinadesc.
        /// </summary>
        public int UsinaIndice
        {
            get => _UsinaIndice;
            set
            {
                _UsinaIndice = value;
                OnPropertyChanged(nameof(UsinaIndice));
            }
        }

        int _FrotacIndice = -1;
        public int FrotacIndice
        {
            get => _FrotacIndice;
            set
            {
                _FrotacIndice = value;
                OnPropertyChanged(nameof(FrotacIndice));
            }
        }

        int _FrotarIndice = -1;
        public int FrotarIndice
        {
            get => _FrotarIndice;
            set
            {
                _FrotarIndice = value;
                OnPropertyChanged(nameof(FrotarIndice));
            }
        }

        int _FrotatIndice = -1;
        public int FrotatIndice
        {
            get => _FrotatIndice;
            set
            {
                _FrotatIndice = value;
                OnPropertyChanged(nameof(FrotatIndice));
            }
        }
        /// <summary>
        /// True for an entry loaded with StatusImage sent.png. Both save commands then just close
        /// the page.
        /// </summary>
        public bool Enviado
        {
            get => _Enviado;
            set
            {
                _Enviado = value;
                OnPropertyChanged(nameof(Enviado));
            }
        }

        /// <summary>
        /// Tells the form whether the chosen farm has any plots to pick from.
        /// </summary>
        public bool PickedFundo
        {
            get { return _PickedFundo; }
            set
            {

                _PickedFundo= value;
                OnPropertyChanged(nameof(PickedFundo));
            }
        }

        /// <summary>
        /// Shows the confirm button. Init hides it, and a successful SalvarCmd check shows it.
        /// </summary>
        public bool btnIsvisible
        {
            get { return _btnIsvisible; }
            set
            {

                _btnIsvisible = value;
                OnPropertyChanged(nameof(btnIsvisible));
            }
        }

        /// <summary>
        /// Both read the record's error text directly and raise no change notification.
        /// BtnConfirmarCmd clears that text before saving.
        /// </summary>
        public bool HasError => !string.IsNullOrWhiteSpace(_TBEntradaCana.ErrorMessage);
        public string ErrorMessage => _TBEntradaCana.ErrorMessage;

    }
}
