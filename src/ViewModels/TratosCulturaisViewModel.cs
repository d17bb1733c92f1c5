/*
 * Backs a form that records a TBTratosCulturais entry (farm, plot, event, applied area, stock
 * items and quantity) in a local Realm database. The text and date properties read and write
 * straight through to one working TBTratosCulturais object, so that object always holds the form's
 * current state. Init loads the picker lists from Realm and builds the commands, and the editing
 * constructor then maps the stored texts back to picker indexes. SalvarCmd only validates and
 * reveals the confirm button; BtnConfirmarCmd validates again, adds a quantity format check and
 * writes the record. Choosing a farm narrows the plot list to that farm's plots.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using mibeTec.Models;
using mibeTec.Services;
using Realms;
using Xamarin.Forms;

namespace mibeTec.ViewModels
{
    public class TratosCulturaisViewModel : BaseViewModel
    {
        /// <summary>
        /// Filled once in Init with every farm description and never replaced, so its property
        /// raises no change notification.
        /// </summary>
        public List<string> _ListaFundoAgricola;
        /// <summary>
        /// Holds every plot until a farm is chosen; the farm index setter and EscolheuFundo then
        /// replace it with that farm's plots.
        /// </summary>
        private List<string> _ListaTalhao;


        /// <summary>
        /// Working copy that the form edits. For a new entry it starts empty; for an edit it is a
        /// copy of the stored record, so the stored one stays untouched until BtnConfirmarCmd
        /// replaces it.
        /// </summary>
        TBTratosCulturais _TBTratosCulturais;
        /// <summary>
        /// The stored record passed in for editing, or null for a new entry; BtnConfirmarCmd
        /// removes it in the same write that adds the working copy.
        /// </summary>
        readonly TBTratosCulturais _AntigoTBTratosCulturais;
        /// <summary>
        /// Chooses at save time between replacing the stored record and adding a new one.
        /// </summary>
        private readonly bool Edicao;

        public List<string> ListaFundoAgricola { get { return _ListaFundoAgricola; } }
        public List<string> ListaTalhao
        {
            get { return _ListaTalhao; }
            // Notifies only when a different list instance is assigned.
            set { if (_ListaTalhao != value) { _ListaTalhao = value; OnPropertyChanged("ListaTalhao"); } }
        }
        public List<string> ListaEvento { get; private set; }
        public List<string> ListaCustoEstoque { get; private set; }
        public List<string> ListaProdutoEstoque { get; private set; }

        public Command SelecionarFundoCommand { get; private set; }
        public Command SalvarCommand { get; private set; }

        public Command BtnConfirmarCommand { get; private set; }


        Realm Realm { get; set; }

        /// <summary>
        /// Picker indexes use -1 for no selection, which is also what FindIndex returns when a
        /// stored text is not in its list.
        /// </summary>
        int _FundoAgricolaIndice = -1;
        int _TalhaoIndice = -1;
        int _EventoIndice = -1;
        int _AreaAplicadaIndice = -1;
        int _ProdutoEstoqueIndice = -1;
        int _CustoEstoqueIndice = -1;
        int _QuantidadeIndice = -1;

        public TratosCulturaisViewModel()
        {
            // Must be created first, because the Data, Hora, Datasys and Horasys setters below
            // write into it.
            _TBTratosCulturais = new TBTratosCulturais();
            Data = DateTime.Now;
            // Invariant HH:mm gives a two-digit 24-hour time, e.g. 14:05 becomes "14:05", so the
            // default always passes the time pattern checked on save.
            Hora = DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture);

            // Datasys and Horasys keep the moment the entry was created, apart from Data and Hora,
            // which the user can change.
            Datasys = Data.ToString("yyyy-MM-dd");
            Horasys = Hora;

            _TBTratosCulturais.Usuario = Settings.Usuario;
            Enviado = false;
            Edicao = false;
            Init();
        }

        public TratosCulturaisViewModel(TBTratosCulturais tratosCulturais)
        {
            _AntigoTBTratosCulturais = tratosCulturais;
            _TBTratosCulturais = new TBTratosCulturais(tratosCulturais);
            // An entry whose status image is "sent.png" counts as sent, and both save commands
            // then just leave the page without validating or writing.
            Enviado = tratosCulturais.StatusImage == "sent.png";
            Edicao = true;
            // Init must run before the lookups below, since it loads the lists they search.
            Init();            

            // Order matters: setting the farm index narrows ListaTalhao to that farm's plots, so
            // the plot index is then looked up in the narrowed list. If the stored farm is not
            // found, FindIndex gives -1, which equals the initial value, so the setter does
            // nothing and ListaTalhao keeps every plot.
            FundoAgricolaIndice = ListaFundoAgricola.FindIndex(x => x == FundoAgricola);
            TalhaoIndice = ListaTalhao.FindIndex(x => x == Talhao);
            EventoIndice = ListaEvento.FindIndex(x => x == Evento);
            CustoEstoqueIndice = ListaCustoEstoque.FindIndex(x => x == CustoEstoque);
            ProdutoEstoqueIndice = ListaProdutoEstoque.FindIndex(x => x == ProdutoEstoque);
        }

        private void Init()
        {
            Title = "Tratos Culturais";

            btnIsvisible = false;

            // One Realm instance serves both the list lookups and the write on save.
            Realm = Realm.GetInstance(Settings.RealmConfig);

            // ToList() loads the objects first, so the projection to Descricao runs in memory
            // rather than inside the Realm query.
            _ListaFundoAgricola = Realm.All<TBFundoAgricola>().ToList().Select(x => x.Descricao).ToList();

            ListaTalhao = Realm.All<TBTalhoes>().ToList().Select(x => x.Descricao).ToList();

            ListaEvento = Realm.All<TBEventos>().ToList().Select(x => x.Descricao).ToList();

            ListaProdutoEstoque = Realm.All<TBProdutosEstoque>().ToList().Select(x => x.Descricao).ToList();

            ListaCustoEstoque = Realm.All<TBCustoEstoque>().ToList().Select(x => x.Descricao).ToList();

            // Each command is allowed to run only while IsBusy is false.
            SelecionarFundoCommand = new Command(() => SelecionarFundoCmd(),() => !IsBusy);
            BtnConfirmarCommand = new Command(() => BtnConfirmarCmd(), () => !IsBusy);
            SalvarCommand = new Command(() => SalvarCmd(),() => !IsBusy);
        }

        /// <summary>
        /// First step of saving: runs the same field checks as BtnConfirmarCmd except the quantity
        /// format, and on success only sets btnIsvisible to show the confirm button; nothing is
        /// written to Realm here. Each failed check shows one alert, clears IsBusy and stops, so
        /// only the first problem is reported.
        /// </summary>
        async void SalvarCmd()
        {
            IsBusy = true;
            // Accepts two-digit hours 00 to 23 and minutes 00 to 59: "07:30" and "23:59" pass,
            // while "7:30" and "24:00" fail.
            Regex regexHora = new Regex("^(([0-1][0-9])|[2][0-3]):([0-5][0-9])$");
#region caso já tenha sido enviado volta para a lista

if (Enviado)
{
    await Application.Current.MainPage.Navigation.PopAsync();
    return;
}
#endregion
#region validações
            //Validações
            if (!regexHora.IsMatch(Hora))
            {
                await DisplayAlert("Erro", "Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59","ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(FundoAgricola))
            {
                await DisplayAlert("Erro", "Necessário selecionar um Fundo Agrícola.","ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Talhao))
            {
                await DisplayAlert("Erro", "Necessário informar o Talhão.","ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Evento))
            {
                await DisplayAlert("Erro", "Necessário informar o Evento.","ok");
                IsBusy = false;
                return;
            }

            Regex areaAplicada = new Regex(@"(([0-9]{1,10})((\.|\,)([0-9]){0,2})?)$");
            // The null test comes first because Regex.IsMatch throws on a null input.
            if (AreaAplicada == null || !areaAplicada.IsMatch(AreaAplicada))
            {
                await DisplayAlert("Erro", "Área Aplicada (ha) informada é inválida (max: 9999999999.99)", "ok");
                IsBusy = false;
                return;
            }
            
            if (string.IsNullOrWhiteSpace(CustoEstoque))
            {
                await DisplayAlert("Erro", "Necessário informar o Produto em Estoque.","ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(ProdutoEstoque))
            {
                await DisplayAlert("Erro", "Necessário informar o Produto em Estoque.","ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Quantidade))
            {
                await DisplayAlert("Erro", "Necessário informar a quantidade de combustível.","ok");
                IsBusy = false;
                return;
            }
#endregion

            btnIsvisible = true;

            IsBusy = false;
        }




        /// <summary>
        /// Final step of saving: repeats the checks of SalvarCmd, also tests the format of
        /// Quantidade, then writes the record and leaves the page. It does not depend on SalvarCmd
        /// having run before it.
        /// </summary>
        async void BtnConfirmarCmd()
        {
            IsBusy = true;
            Regex regexHora = new Regex("^(([0-1][0-9])|[2][0-3]):([0-5][0-9])$");
            #region caso já tenha sido enviado volta para a lista

            if (Enviado)
            {
                await Application.Current.MainPage.Navigation.PopAsync();
                return;
            }
            #endregion
            #region validações
            //Validações
            if (!regexHora.IsMatch(Hora))
            {
                await DisplayAlert("Erro", "Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(FundoAgricola))
            {
                await DisplayAlert("Erro", "Necessário selecionar um Fundo Agrícola.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Talhao))
            {
                await DisplayAlert("Erro", "Necessário informar o Talhão.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Evento))
            {
                await DisplayAlert("Erro", "Necessário informar o Evento.", "ok");
                IsBusy = false;
                return;
            }

            Regex areaAplicada = new Regex(@"(([0-9]{1,10})((\.|\,)([0-9]){0,2})?)$");
            if (AreaAplicada == null || !areaAplicada.IsMatch(AreaAplicada))
            {
                await DisplayAlert("Erro", "Área Aplicada (ha) informada é inválida (max: 9999999999.99)", "ok");
                IsBusy = false;
                return;
            }

            if (string.IsNullOrWhiteSpace(CustoEstoque))
            {
                await DisplayAlert("Erro", "Necessário informar o Produto em Estoque.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(ProdutoEstoque))
            {
                await DisplayAlert("Erro", "Necessário informar o Produto em Estoque.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Quantidade))
            {
                await DisplayAlert("Erro", "Necessário informar a quantidade de combustível.", "ok");
                IsBusy = false;
                return;
            }          

            Regex quantidade = new Regex(@"(([0-9]{1,10})((\.|\,)([0-9]){0,2})?)$");
            // Quantidade is already known to be non-blank here, so IsMatch never receives null.
            if (!quantidade.IsMatch(Quantidade))
            {
                await DisplayAlert("Erro", "Quantidade informada é inválida (max: 9999999999.99)", "ok");
                IsBusy = false;
                return;
            }
            #endregion
            try
            {
                // Marks the record as saved but not yet sent and clears any earlier error, which
                // makes HasError false.
                _TBTratosCulturais.StatusImage = "saved.png";
                _TBTratosCulturais.ErrorMessage = "";
                // Both steps run inside one write transaction, so an exception inside it leaves
                // the stored data as it was.
                Realm.Write(() =>
                {
                    // When editing, the stored record is removed and the working copy is added in
                    // its place; a new entry is added with update set to true, which overwrites an
                    // object with the same primary key instead of failing.
                    if (Edicao)
                    {
                        Realm.Remove(_AntigoTBTratosCulturais);
                        Realm.Add(_TBTratosCulturais, false);
                    }
                    else
                        Realm.Add(_TBTratosCulturais, true);
                });
                // The page is left only after a successful write; on failure the user stays on the
                // form and can try again.
                await DisplayAlert("Sucesso", "Dados salvos com Sucesso!", "ok");
                await Application.Current.MainPage.Navigation.PopAsync();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                await DisplayAlert("Erro", "Ocorreu um erro, tente novamente.", "ok");
                IsBusy = false;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Opens the farm picker as a modal page and attaches EscolheuFundo to its event, which
        /// receives the chosen farm. Each call creates a new picker page and a new subscription.
        /// </summary>
        async void SelecionarFundoCmd()
        {
            IsBusy = true;
            var SelecionarFundoPage = new Views.Helpers.SelecionarFundoPage();
            await Application.Current.MainPage.Navigation.PushModalAsync(SelecionarFundoPage);
            SelecionarFundoPage.EscolheuFundo += EscolheuFundo;
            IsBusy = false;
        }

        void EscolheuFundo(object sender, EventArgs e)
        {
            // The event arguments are expected to be ItemTappedEventArgs whose Item is a
            // TBFundoAgricola.
            var tapped = e as ItemTappedEventArgs;
            var fundoAgricola = (TBFundoAgricola)tapped.Item;
            FundoAgricola = fundoAgricola.Descricao;
            // The farm's code is found by matching its description, and First() takes the first
            // match, so farms sharing a description resolve to the same code. Plots belong to a
            // farm through that code in their Fundo field.
            var fundo = Realm.All<TBFundoAgricola>().Where(x => x.Descricao == FundoAgricola).First().Codigo;
            var talhoes = Realm.All<TBTalhoes>().Where(x => x.Fundo == fundo).ToList();
            // When the farm has no plots, the list is emptied and PickedFundo is false. A plot
            // picked before is dropped.
            Talhao = null;
            if (talhoes.Count != 0)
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
        #region Getters & Setters

        public DateTime Data
        {
            // Returns the stored date converted to local time; the setter writes the value
            // straight into the working record.
            get { return _TBTratosCulturais.Data.LocalDateTime; }
            set
            {
                _TBTratosCulturais.Data = value;
                OnPropertyChanged("Data");
            }
        }

        public string Hora
        {
            get { return _TBTratosCulturais.Hora; }
            set
            {
                _TBTratosCulturais.Hora = value;
                OnPropertyChanged("Hora");
            }
        }

        public string FundoAgricola
        {
            get { return _TBTratosCulturais.FundoAgricola; }
            set
            {
                _TBTratosCulturais.FundoAgricola = value;
                OnPropertyChanged("FundoAgricola");
            }
        }

        public string Talhao
        {
            get { return _TBTratosCulturais.Talhao; }
            set
            {
                _TBTratosCulturais.Talhao = value;
                OnPropertyChanged("Talhao");
            }
        }

        public string Evento
        {
            get { return _TBTratosCulturais.Evento; }
            set
            {
                _TBTratosCulturais.Evento = value;
                OnPropertyChanged("Evento");
            }
        }

        public string AreaAplicada
        {
            get { return _TBTratosCulturais.AreaAplicada; }
            set
            {
                _TBTratosCulturais.AreaAplicada = value;
                OnPropertyChanged("AreaAplicada");
            }
        }

        public string CustoEstoque
        {
            get { return _TBTratosCulturais.CustoEstoque; }
            set
            {
                _TBTratosCulturais.CustoEstoque = value;
                OnPropertyChanged("CustoEstoque");
            }
        }

        public string ProdutoEstoque
        {
            get { return _TBTratosCulturais.ProdutoEstoque; }
            set
            {
                _TBTratosCulturais.ProdutoEstoque = value;
                OnPropertyChanged("ProdutoEstoque");
            }
        }

        public string Quantidade
        {
            get { return _TBTratosCulturais.Quantidade; }
            set
            {
                _TBTratosCulturais.Quantidade = value;
                OnPropertyChanged("Quantidade");
            }
        }

        public string Observacoes
        {
            get { return _TBTratosCulturais.Observacoes; }
            set
            {
                _TBTratosCulturais.Observacoes = value;
                OnPropertyChanged("Observacoes");
            }
        }

        public string Datasys
        {            
            get { return _TBTratosCulturais.Datasys; }
            set
            {
                _TBTratosCulturais.Datasys = value;
                OnPropertyChanged("Datasys");
            }
        }

        public string Horasys
        {
            get { return _TBTratosCulturais.Horasys; }
            set
            {
                _TBTratosCulturais.Horasys = value;
                OnPropertyChanged("Horasys");
            }
        }

        public string Latitude
        {
            get { return _TBTratosCulturais.Latitude; }
            set
            {
                _TBTratosCulturais.Latitude = value;
                OnPropertyChanged("Latitude");
            }
        }

        public string Longitude
        {
            get { return _TBTratosCulturais.Longitude; }
            set
            {
                _TBTratosCulturais.Longitude = value;
                OnPropertyChanged("Longitude");
            }
        }

        /// <summary>
        /// Read-only here: the form never sets a message, it only clears it before saving.
        /// </summary>
        public string ErrorMessage
        {
            get { return _TBTratosCulturais.ErrorMessage; }
        }

        public bool HasError
        {
            get { return !string.IsNullOrWhiteSpace(_TBTratosCulturais.ErrorMessage); }
        }

        /// <summary>
        /// Maps a picker index to the farm text and narrows the plot list as EscolheuFundo does,
        /// but keeps the current Talhao, which lets the editing constructor find the stored plot in
        /// the narrowed list. Setting -1 only notifies and leaves the farm and plot list as they
        /// were; setting the same index again does nothing.
        /// </summary>
        public int FundoAgricolaIndice
        {
            get { return _FundoAgricolaIndice; }
            set
            {
                if (_FundoAgricolaIndice != value)
                {
                    _FundoAgricolaIndice = value;
                    OnPropertyChanged("FundoAgricolaIndice");
                    if (_FundoAgricolaIndice == -1)
                        return;
                    FundoAgricola = ListaFundoAgricola[_FundoAgricolaIndice];
                    var fundo = Realm.All<TBFundoAgricola>().Where(x => x.Descricao == FundoAgricola).First().Codigo;
                    var talhoes = Realm.All<TBTalhoes>().Where(x => x.Fundo == fundo).ToList();
                    if (talhoes.Count != 0)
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

        /// <summary>
        /// -1 leaves Talhao unchanged; any other index must be valid for the current ListaTalhao,
        /// which changes whenever a farm is chosen.
        /// </summary>
        public int TalhaoIndice
        {
            get { return _TalhaoIndice; }
            set
            {
                if (_TalhaoIndice != value)
                {
                    _TalhaoIndice = value;
                    OnPropertyChanged("TalhaoIndice");
                    if (_TalhaoIndice != -1)
                        Talhao = ListaTalhao[_TalhaoIndice];
                }
            }
        }

        /// <summary>
        /// Only stores the index and notifies; the event text itself is held by Evento. The index
        /// properties below work the same way.
        /// </summary>
        public int EventoIndice
        {
            get { return _EventoIndice; }
            set
            {
                _EventoIndice = value;
                OnPropertyChanged("EventoIndice");
            }
        }

        public int AreaAplicadaIndice
        {
            get { return _AreaAplicadaIndice; }
            set
            {
                _AreaAplicadaIndice = value;
                OnPropertyChanged("AreaAplicadaIndice");
            }
        }

        public int ProdutoEstoqueIndice
        {
            get { return _ProdutoEstoqueIndice; }
            set
            {
                _ProdutoEstoqueIndice = value;             
                    OnPropertyChanged("ProdutoEstoqueIndice");
                
            }
        }

        public int CustoEstoqueIndice
        {
            get { return _CustoEstoqueIndice; }
            set
            {
                _CustoEstoqueIndice = value;                
                OnPropertyChanged("CustoEstoqueIndice");
            }
        }

        public int QuantidadeIndice
        {
            get { return _QuantidadeIndice; }
            set
            {
                _QuantidadeIndice = value;
                OnPropertyChanged("QuantidadeIndice");
            }
        }

        /// <summary>
        /// Starts false in Init and becomes true once SalvarCmd's checks pass, revealing the
        /// confirm button.
        /// </summary>
        bool _btnIsvisible;
        public bool btnIsvisible
        {
            get { return _btnIsvisible; }
            set {                
                _btnIsvisible = value;
                OnPropertyChanged("btnIsvisible");
            }
        }

        /// <summary>
        /// Decides whether the save commands validate and write or just leave the page.
        /// </summary>
        bool _Enviado;
        public bool Enviado
        {
            get { return _Enviado; }
            set
            {                
                _Enviado = value;
                OnPropertyChanged("Enviado");
            }
        }

        /// <summary>
        /// True only when the chosen farm has at least one plot.
        /// </summary>
        private bool _PickedFundo;
        public bool PickedFundo
        {
            get { return _PickedFundo; }
            set { _PickedFundo = value; OnPropertyChanged("PickedFundo"); }
        }
#endregion
    }
}
