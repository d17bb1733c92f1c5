/*
 * Creates or edits a TBHorasMaquina machine-hours record, the open entry that
 * FinalizarHorasMaquinaViewModel later looks up and closes. Init opens one Realm instance kept in
 * the Realm property, loads the descriptions of operators, fleets, operation types and
 * agricultural funds into lists for selection, and sets up the commands. Fleet and fund can also
 * be chosen on modal pages that report back through events, and the fleet can be scanned from a QR
 * code. SalvarCmd only validates and reveals the confirm button, BtnConfirmarCmd validates again
 * and writes, and for sent records both commands just navigate back.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using mibeTec.Models;
using mibeTec.Services;
using mibeTec.Views.Helpers;
using static mibeTec.Services.APIServices;
using Realms;
using System.Linq;
using System.Text.RegularExpressions;

namespace mibeTec.ViewModels
{
    public class HorasMaquinaViewModel : BaseViewModel
    {
        /// <summary>
        /// Working copy bound by every property below; for a new record this is the object added to
        /// Realm.
        /// </summary>
        private TBHorasMaquina _TBHorasMaquina;
        private readonly TBHorasMaquina _AntigoTBHorasMaquina;
        private readonly Boolean Edicao;

        /// <summary>
        /// Index fields start at -1, meaning nothing chosen; -1 is also what FindIndex returns when
        /// a stored value is not in its list.
        /// </summary>
        private int _QuantidadeIndice = -1;
        private int _OperadorIndice = -1;
        private int _FrotaIndice = -1;
        private int _OperacaoIndice = -1;
        private int _FundoAgricolaIndice = -1;
        private bool _btnIsvisible;
        private bool _Enviado;

        /// <summary>
        /// Each list holds Descricao strings in the order Realm returns them. The record stores the
        /// chosen description text, not an identifier.
        /// </summary>
        public List<string> ListaOperador { get; private set; }
        public List<string> ListaFrota { get; private set; }
        public List<string> ListaOperacao { get; private set; }
        public List<string> ListaFundoAgricola { get; private set; }
        public Command LerFrotaCommand { get; private set; }
        public Command SalvarCommand { get; private set; }
        public Command SelecionarFrotaCommand { get; private set; }
        public Command SelecionarFundoCommand { get; private set; }
        public Command BtnConfirmarCommand { get; private set; }
        /// <summary>
        /// Opened in Init and reused by LerFrotaCmd and BtnConfirmarCmd, so the lookups and the
        /// write all go through this one instance.
        /// </summary>
        private Realm Realm { get; set; }

        public HorasMaquinaViewModel(string chave)
        {
            _TBHorasMaquina = new TBHorasMaquina();
            Data = DateTime.Now;
            Hora = DateTime.Now.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            Datasys = Data.ToString("yyyy-MM-dd");
            Horasys = Hora;
            _TBHorasMaquina.Usuario = Settings.Usuario;
            _TBHorasMaquina.NumeroLancamento = chave;
            // New records start open; the finalizing model searches for Aberto == true and sets it
            // to false.
            _TBHorasMaquina.Aberto = true;
            Enviado = false;
            Edicao = false;
            Init();
        }

        public HorasMaquinaViewModel(TBHorasMaquina horasMaquina)
        {
            _AntigoTBHorasMaquina = horasMaquina;
            _TBHorasMaquina = new TBHorasMaquina(horasMaquina);
            Enviado = horasMaquina.StatusImage == "sent.png";
            Edicao = true;
            Init();
            // Must run after Init, because the lists are built there. A stored value missing from
            // its list, for example an operator description no longer in TBOperadores, gives index
            // -1, the same as no selection.
            OperadorIndice = ListaOperador.FindIndex(x => x == Operador);
            OperacaoIndice = ListaOperacao.FindIndex(x => x == Operacao);
            FrotaIndice = ListaFrota.FindIndex(x => x == Frota);
            FundoAgricolaIndice = ListaFundoAgricola.FindIndex(x => x == FundoAgricola);
        }

        private void Init()
        {
            Title = "Horas Máquina";

            btnIsvisible = false;

            // GetInstance is synchronous, so constructing the view model opens the database and
            // reads all four tables on the calling thread.
            Realm = Realm.GetInstance(Settings.RealmConfig);

            // ToList before Select brings the Realm objects into memory first, so the projection
            // to Descricao runs in memory rather than in the Realm query.
            ListaFundoAgricola = Realm.All<TBFundoAgricola>().ToList().Select(x => x.Descricao).ToList();
            ListaOperador = Realm.All<TBOperadores>().ToList().Select(x => x.Descricao).ToList();
            ListaFrota = Realm.All<TBFrotas>().ToList().Select(x => x.Descricao).ToList();
            ListaOperacao = Realm.All<TBTiposOperacao>().ToList().Select(x => x.Descricao).ToList();

            BtnConfirmarCommand = new Command(() => BtnConfirmarCmd(), () => !IsBusy);
            SelecionarFrotaCommand = new Command(() => SelecionarFrotaCmd(), () => !IsBusy);
            SelecionarFundoCommand = new Command(() => SelecionarFundoCmd(), () => !IsBusy);
            LerFrotaCommand = new Command(() => LerFrotaCmd(), () => !IsBusy);

            SalvarCommand = new Command(() => SalvarCmd(), () => !IsBusy);
        }

        /// <summary>
        /// First step of saving. It checks the fields in a fixed order and alerts on the first
        /// failure, and success only reveals the confirm button without writing anything.
        /// </summary>
        private async void SalvarCmd()
        {
            IsBusy = true;

            if (Enviado)
            {
                await Application.Current.MainPage.Navigation.PopAsync();
                return;
            }

            Regex regex = new Regex(@"^(([0-1][0-9])|[2][0-3]):([0-5][0-9])$");

            if (!regex.IsMatch(Hora))
            {
                await DisplayAlert("Erro", "Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(NumeroLancamento))
            {
                await DisplayAlert("Erro", "Numero de lançamento Invalido!", "ok");
                IsBusy = false;
                return;
            }
            // The text "Clique Para Selecionar!" counts as no choice for Operador, Frota and
            // Operacao, while FundoAgricola and HorimetroInicial are only checked for blank
            // values. Observacoes is not checked in either save step.
            if (string.IsNullOrEmpty(Operador) || Operador == "Clique Para Selecionar!")
            {
                await DisplayAlert("Erro", "Necessário selecionar um Operador.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Frota) || Frota == "Clique Para Selecionar!")
            {
                await DisplayAlert("Erro", "Necessário informar a Frota.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Operacao) || Operacao == "Clique Para Selecionar!")
            {
                await DisplayAlert("Erro", "Necessário informar a Operacao.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(FundoAgricola))
            {
                await DisplayAlert("Erro", "Necessário informar o FundoAgricola.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(HorimetroInicial))
            {
                await DisplayAlert("Erro", "Necessário informar o Horimetro Inicial.", "ok");
                IsBusy = false;
                return;
            }
            btnIsvisible = true;
            IsBusy = false;
        }

        /// <summary>
        /// Pushes the modal picker and subscribes to its EscolheuFrota event once the push
        /// completes. Each call creates a new page, so each page gets its own single handler.
        /// </summary>
        private async void SelecionarFrotaCmd()
        {
            IsBusy = true;

            var page = new SelecionarFrotaPage();
            await Application.Current.MainPage.Navigation.PushModalAsync(page);
            page.EscolheuFrota += EscolheuFrota;
            IsBusy = false;
        }

        private async void SelecionarFundoCmd()
        {
            IsBusy = true;

            var page = new SelecionarFundoPage();
            await Application.Current.MainPage.Navigation.PushModalAsync(page);
            page.EscolheuFundo += EscolheuFundo;
            IsBusy = false;
        }

        /// <summary>
        /// Expects ItemTappedEventArgs whose Item is a TBFrotas and copies only its Descricao into
        /// Frota; FrotaIndice is left as it was.
        /// </summary>
        private void EscolheuFrota(object sender, EventArgs e)
        {
            var model = e as ItemTappedEventArgs;
            var frota = model.Item as TBFrotas;
            Frota = frota.Descricao;
        }

        /// <summary>
        /// Scans a QR code and looks up the fleet whose Codigo equals the text read. An empty
        /// result means nothing was read and is ignored. When no fleet matches, FirstOrDefault
        /// gives null, reading Descricao throws, and the catch shows the invalid QR alert while
        /// Frota keeps its old value. IsBusy is not set here.
        /// </summary>
        private async void LerFrotaCmd()
        {
            var FrotaCodigo = await QRCodeService.ReadQRCode();
            if (FrotaCodigo == "")
            {
                return;
            }
            try
            {
                Frota = Realm.All<TBFrotas>().Where(x => x.Codigo == FrotaCodigo).FirstOrDefault().Descricao;
            }
            catch
            {
                await DisplayAlert("Erro", "QR inválido ou ilegível.", "ok");
            }
        }

        /// <summary>
        /// Works like EscolheuFrota but for TBFundoAgricola, copying only Descricao into
        /// FundoAgricola; FundoAgricolaIndice is not updated.
        /// </summary>
        private void EscolheuFundo(object sender, EventArgs e)
        {
            var model = e as ItemTappedEventArgs;
            var fundo = model.Item as TBFundoAgricola;
            FundoAgricola = fundo.Descricao;
        }

        /// <summary>
        /// Second step of saving. It repeats the checks of SalvarCmd, so changes made after the
        /// first step are caught, and then writes the record.
        /// </summary>
        private async void BtnConfirmarCmd()
        {
            IsBusy = true;

            if (Enviado)
            {
                await Application.Current.MainPage.Navigation.PopAsync();
                return;
            }

            Regex regex = new Regex(@"^(([0-1][0-9])|[2][0-3]):([0-5][0-9])$");

            if (!regex.IsMatch(Hora))
            {
                await DisplayAlert("Erro", "Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(NumeroLancamento))
            {
                await DisplayAlert("Erro", "Numero de lançamento Invalido!", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(Operador) || Operador == "Clique Para Selecionar!")
            {
                await DisplayAlert("Erro", "Necessário selecionar um Operador.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Frota) || Frota == "Clique Para Selecionar!")
            {
                await DisplayAlert("Erro", "Necessário informar a Frota.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Operacao) || Operacao == "Clique Para Selecionar!")
            {
                await DisplayAlert("Erro", "Necessário informar a Operacao.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(FundoAgricola))
            {
                await DisplayAlert("Erro", "Necessário informar o FundoAgricola.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(HorimetroInicial))
            {
                await DisplayAlert("Erro", "Necessário informar o Horimetro Inicial.", "ok");
                IsBusy = false;
                return;
            }

            try
            {
                // Saved status and a cleared error make HasError false for this record.
                _TBHorasMaquina.StatusImage = "saved.png";
                _TBHorasMaquina.ErrorMessage = "";

                // Single transaction: in an edit, removing the original and adding the copy commit
                // together, so a failure leaves the stored original as it was.
                Realm.Write(() =>
                {
                    if (Edicao)
                    {
                        Realm.Remove(_AntigoTBHorasMaquina);
                        Realm.Add(_TBHorasMaquina, false);
                    }
                    else
                    {
                        // Added with update set, so an existing object with the same primary key
                        // is overwritten instead of raising an error.
                        Realm.Add(_TBHorasMaquina, true);
                    }
                });
                await DisplayAlert("Sucesso", "Dados salvos com Sucesso!", "ok");
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // The exception message goes only to the console. The user sees a generic alert,
                // the page stays open, and IsBusy is reset so the save can be tried again.
                Console.WriteLine(ex.Message);
                await DisplayAlert("Erro", "Ocorreu um erro, tente novamente.", "ok");
                IsBusy = false;
            }

            IsBusy = false;
        }

        #region props

        public string NumeroLancamento
        {
            get { return _TBHorasMaquina.NumeroLancamento; }
            set
            {
                _TBHorasMaquina.NumeroLancamento = value;
                OnPropertyChanged(nameof(NumeroLancamento));
            }
        }

        public DateTime Data
        {
            // Stored on the record as an offset value and returned in local time; the new-record
            // constructor formats Datasys from this getter.
            get { return _TBHorasMaquina.Data.LocalDateTime; }
            set
            {
                _TBHorasMaquina.Data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        public string Hora
        {
            get { return _TBHorasMaquina.Hora; }
            set
            {
                _TBHorasMaquina.Hora = value;
                OnPropertyChanged(nameof(Hora));
            }
        }

        public string Operador
        {
            get { return _TBHorasMaquina.Operador; }
            set
            {
                _TBHorasMaquina.Operador = value;
                OnPropertyChanged(nameof(Operador));
            }
        }

        public string Frota
        {
            get { return _TBHorasMaquina.Frota; }
            set
            {
                _TBHorasMaquina.Frota = value;
                OnPropertyChanged(nameof(Frota));
            }
        }

        public string Operacao
        {
            get { return _TBHorasMaquina.Operacao; }
            set
            {
                _TBHorasMaquina.Operacao = value;
                OnPropertyChanged(nameof(Operacao));
            }
        }

        public string FundoAgricola
        {
            get { return _TBHorasMaquina.FundoAgricola; }
            set
            {
                _TBHorasMaquina.FundoAgricola = value;
                OnPropertyChanged(nameof(FundoAgricola));
            }
        }

        public string HorimetroInicial
        {
            get { return _TBHorasMaquina.HorimetroInicial; }
            set
            {
                _TBHorasMaquina.HorimetroInicial = value;
                OnPropertyChanged(nameof(HorimetroInicial));
            }
        }

        public string Observacoes
        {
            get { return _TBHorasMaquina.Observacoes; }
            set
            {
                _TBHorasMaquina.Observacoes = value;
                OnPropertyChanged(nameof(Observacoes));
            }
        }

        public string Datasys
        {
            get { return _TBHorasMaquina.Datasys; }
            set
            {
                _TBHorasMaquina.Datasys = value;
                OnPropertyChanged(nameof(Datasys));
            }
        }

        public string Horasys
        {
            get { return _TBHorasMaquina.Horasys; }
            set
            {
                _TBHorasMaquina.Horasys = value;
                OnPropertyChanged(nameof(Horasys));
            }
        }

        public string Latitude
        {
            get { return _TBHorasMaquina.Latitude; }
            set
            {
                _TBHorasMaquina.Latitude = value;
                OnPropertyChanged(nameof(Latitude));
            }
        }

        public string Longitude
        {
            get { return _TBHorasMaquina.Longitude; }
            set
            {
                _TBHorasMaquina.Longitude = value;
                OnPropertyChanged(nameof(Longitude));
            }
        }

        public string ErrorMessage { get { return _TBHorasMaquina.ErrorMessage; } }
        /// <summary>
        /// True only when ErrorMessage has non-whitespace text; ErrorMessage has no setter here and
        /// changes only through the record.
        /// </summary>
        public bool HasError { get { return !string.IsNullOrWhiteSpace(_TBHorasMaquina.ErrorMessage); } }

        public int QuantidadeIndice
        {
            get => _QuantidadeIndice;
            set
            {
                _QuantidadeIndice = value;
                OnPropertyChanged(nameof(QuantidadeIndice));
            }
        }

        public int OperadorIndice
        {
            get => _OperadorIndice;
            set
            {
                _OperadorIndice = value;
                OnPropertyChanged(nameof(OperadorIndice));
            }
        }

        public int FrotaIndice
        {
            get => _FrotaIndice;
            set
            {
                _FrotaIndice = value;
                OnPropertyChanged(nameof(FrotaIndice));
            }
        }

        public int OperacaoIndice
        {
            get => _OperacaoIndice;
            set
            {
                _OperacaoIndice = value;
                OnPropertyChanged(nameof(OperacaoIndice));
            }
        }

        public int FundoAgricolaIndice
        {
            get => _FundoAgricolaIndice;
            set
            {
                _FundoAgricolaIndice = value;
                OnPropertyChanged(nameof(FundoAgricolaIndice));
            }
        }

        public bool btnIsvisible
        {
            get => _btnIsvisible;
            set
            {
                _btnIsvisible = value;
                OnPropertyChanged(nameof(btnIsvisible));
            }
        }
        public bool Enviado
        {
            get => _Enviado;
            set
            {
                _Enviado = value;
                OnPropertyChanged(nameof(Enviado));
            }
        }
        #endregion
    }
}
