/*
 * A view model for a form that creates or edits one stopped-hours record (TBHorasParadas) and
 * stores it in the Realm database. Every bound property reads and writes straight through to the
 * working record _TBHorasParadas, so the form edits that object directly. One constructor starts a
 * new record for a launch number, and the other builds a working record from an existing one. Both
 * then call Init, which opens Realm, loads the reason list and creates the commands. SalvarCommand
 * only validates and reveals the confirm button, while BtnConfirmarCommand runs the same checks
 * again and writes to Realm. For a record already sent, both commands just navigate back.
 */
using Newtonsoft.Json;
using mibeTec.Models;
using mibeTec.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace mibeTec.ViewModels
{
    public class HorasParadasViewModel : BaseViewModel
    {
        /// <summary>
        /// The working record behind every property; on confirm it is the object added to Realm.
        /// </summary>
        TBHorasParadas _TBHorasParadas;
        /// <summary>
        /// The record passed in for editing, removed from Realm on confirm so the working record
        /// takes its place; null for new records.
        /// </summary>
        private readonly TBHorasParadas _AntigaTBHorasParadas;
        public List<string> ListaMotivo { get; private set; }
        public Command SalvarCommand { get; private set; }
        Realm Realm { get; set; }
        public Command BtnConfirmarCommand { get; private set; }
        /// <summary>
        /// Chooses between the replace path and the add path on confirm, and whether the stop
        /// counter advances.
        /// </summary>
        readonly bool Edicao;
        /// <summary>
        /// -1 means no reason is selected; the setter does not touch Motivo for it.
        /// </summary>
        private int _MotivoIndice = -1;

        /// <summary>
        /// Becomes true once SalvarCmd has validated the form, which shows the confirm button.
        /// </summary>
        bool _btnIsvisible;
        bool _Enviado;
        public HorasParadasViewModel(string chave)
        {
            // Must be created before the property setters below, since each of them writes into
            // it.
            _TBHorasParadas = new TBHorasParadas();
            Data = DateTime.Now;
            // Invariant 24-hour format, e.g. a quarter past two in the afternoon gives "14:15",
            // which the validation pattern accepts.
            Hora = DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture);
            Datasys = Data.ToString("yyyy-MM-dd");
            Horasys = Hora;
            _TBHorasParadas.Usuario = Settings.Usuario;
            _TBHorasParadas.NumeroLancamento = chave;
            // Next stop number is the stored counter plus one, padded to at least three digits:
            // counter 7 gives "008", counter 999 gives "1000". Nothing is reserved here, so two
            // unsaved forms get the same number.
            _TBHorasParadas.NumeroParada = (Settings.NumeroHorasParada + 1).ToString("000");
            Enviado = false;

            Edicao = false;

            Init();
        }

        public HorasParadasViewModel(TBHorasParadas horasParadas)
        {
            _AntigaTBHorasParadas = horasParadas;
            _TBHorasParadas = new TBHorasParadas(horasParadas);
            // Sent status is read from the status image name and decides whether the commands save
            // or only go back.
            Enviado = horasParadas.StatusImage == "sent.png";
            Edicao = true;

            Init();
            // Must follow Init, which fills ListaMotivo. If the stored reason is not in the list,
            // FindIndex gives -1, the index stays unchanged and Motivo keeps its stored text.
            MotivoIndice = ListaMotivo.FindIndex(x => x == Motivo);
        }

        private void Init()
        {
            Title = "Horas Paradas";
            btnIsvisible = false;
            // Kept for the life of the view model and used later for the write in BtnConfirmarCmd.
            Realm = Realms.Realm.GetInstance(Settings.RealmConfig);
            // Reason descriptions in query order; MotivoIndice indexes into this list.
            ListaMotivo = Realm.All<TBMotivoHorasParadas>().ToList().Select(x => x.Descricao).ToList();
            BtnConfirmarCommand = new Command(() => BtnConfirmarCmd(), () => !IsBusy);
            SalvarCommand = new Command(() => SalvarCmd(), () => !IsBusy);
        }

        /// <summary>
        /// Validation only: nothing is written, and on success the confirm button becomes visible.
        /// </summary>
        async void SalvarCmd()
        {
            IsBusy = true;
            if (Enviado)
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                return;
            }
            // Two-digit hour 00–23 and minutes 00–59: "07:30" and "23:59" pass, "7:30" and "24:00"
            // fail.
            Regex r = new Regex(@"^(([0-1][0-9])|[2][0-3]):([0-5][0-9])$");
            if (!r.IsMatch(Hora))
            {
                await DisplayAlert("Erro", "Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", "ok");
                IsBusy = false;
                return;
            }

            if (string.IsNullOrEmpty(NumeroLancamento))
            {
                await DisplayAlert("Erro", "Necessário selecionar um Numero de Lançamento.", "ok");
                IsBusy = false;
                return;
            }
            // The placeholder text counts as no selection.
            if (string.IsNullOrWhiteSpace(Motivo) || Motivo == "Clique para Selecionar!")
            {
                await DisplayAlert("Erro", "Necessário informar o Evento.", "ok");
                IsBusy = false;
                return;
            }
            // The end time is checked with the same pattern, and a null value fails before the regex
            // is run.
            if (HoraFinal == null || !r.IsMatch(HoraFinal))
            {
                await DisplayAlert("Erro", "Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", "ok");
                IsBusy = false;
                return;
            }
            btnIsvisible = true;
            IsBusy = false;
        }

        /// <summary>
        /// Repeats every check from SalvarCmd because fields can still change after the confirm
        /// button appears.
        /// </summary>
        async void BtnConfirmarCmd()
        {
            IsBusy = true;
            if (Enviado)
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                return;
            }

            Regex r = new Regex(@"^(([0-1][0-9])|[2][0-3]):([0-5][0-9])$");
            if (!r.IsMatch(Hora))
            {
                await DisplayAlert("Erro", "Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(NumeroLancamento))
            {
                await DisplayAlert("Erro", "Necessário selecionar um Numero de Lançamento.", "ok");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(Motivo) || Motivo == "Clique para Selecionar!")
            {
                await DisplayAlert("Erro", "Necessário informar o Evento.", "ok");
                IsBusy = false;
                return;
            }
            if (HoraFinal == null || !r.IsMatch(HoraFinal))
            {
                await DisplayAlert("Erro", "Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", "ok");
                IsBusy = false;
                return;
            }

            try
            {
                // Marks the record as saved and clears any earlier error, so HasError is false for
                // it.
                _TBHorasParadas.StatusImage = "saved.png";
                _TBHorasParadas.ErrorMessage = "";
                // Removal and addition run in one transaction, so an edit either replaces the old
                // record fully or changes nothing.
                Realm.Write(() =>
                {
                    if (Edicao)
                    {
                        // The original is removed before the edited instance is added.
                        Realm.Remove(_AntigaTBHorasParadas);
                        Realm.Add(_TBHorasParadas);
                    }
                    else
                        Realm.Add(_TBHorasParadas, true);
                });
                // The counter is bumped only once the write has succeeded.
                if (!Edicao)
                    Settings.NumeroHorasParada++;
                await DisplayAlert("Sucesso", "Dados salvos com Sucesso!", "ok");
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception exce)
            {
                Console.WriteLine(exce.Message);
                await DisplayAlert("Erro", "Ocorreu um erro, tente novamente.", "ok");
                IsBusy = false;
            }

            IsBusy = false;
        }

        public DateTime Data
        {
            // The stored value is returned as local time.
            get { return _TBHorasParadas.Data.LocalDateTime; }
            set { _TBHorasParadas.Data = value; OnPropertyChanged(); }
        }
        public string Hora
        {
            get { return _TBHorasParadas.Hora; }
            set { _TBHorasParadas.Hora = value; OnPropertyChanged(); }
        }

        public string NumeroLancamento
        {
            get { return _TBHorasParadas.NumeroLancamento; }
            set { _TBHorasParadas.NumeroLancamento = value; OnPropertyChanged(); }
        }
        public string NumeroParada
        {
            get { return _TBHorasParadas.NumeroParada; }
            set { _TBHorasParadas.NumeroParada = value; OnPropertyChanged(); }
        }

        public string Motivo
        {
            get { return _TBHorasParadas.Motivo; }
            set { _TBHorasParadas.Motivo = value; OnPropertyChanged(); }
        }
         
        public string HoraInicial
        {
            get { return _TBHorasParadas.HoraInicial; }
            set { _TBHorasParadas.HoraInicial = value; OnPropertyChanged(); }
        }

        public string HoraFinal
        {
            get { return _TBHorasParadas.HoraFinal; }
            set { _TBHorasParadas.HoraFinal = value; OnPropertyChanged(); }
        }

        public string Observacoes
        {
            get { return _TBHorasParadas.Observacoes; }
            set { _TBHorasParadas.Observacoes = value; OnPropertyChanged(); }
        }
        public string Datasys
        {
            get { return _TBHorasParadas.Datasys; }
            set { _TBHorasParadas.Datasys = value; OnPropertyChanged(); }
        }
        public string Horasys
        {
            get { return _TBHorasParadas.Horasys; }
            set { _TBHorasParadas.Horasys = value; OnPropertyChanged(); }
        }

        public string Latitude
        {
            get { return _TBHorasParadas.Latitude; }
            set { _TBHorasParadas.Latitude = value; OnPropertyChanged(); }
        }
        public string Longitude
        {
            get { return _TBHorasParadas.Longitude; }
            set { _TBHorasParadas.Longitude = value; OnPropertyChanged(); }

        }
        public string ErrorMessage => _TBHorasParadas.ErrorMessage;
        /// <summary>
        /// True only when the stored message has visible characters.
        /// </summary>
        public bool HasError => !string.IsNullOrWhiteSpace(_TBHorasParadas.ErrorMessage);
        public int MotivoIndice
        {
            get { return _MotivoIndice; }
            set
            {
                // Repeating the same index does nothing. Otherwise the description at that index
                // is copied into Motivo, e.g. index 2 sets Motivo to ListaMotivo[2].
                if (_MotivoIndice != value)
                {
                    _MotivoIndice = value;
                    OnPropertyChanged();
                    if (_MotivoIndice != -1)
                    {
                        Motivo = ListaMotivo[_MotivoIndice];
                    }
                }
            }
        }
        public bool btnIsvisible
        {
            get { return _btnIsvisible; }
            set
            {
                _btnIsvisible = value;
                OnPropertyChanged(nameof(btnIsvisible));
            }
        }

        public bool Enviado
        {
            get { return _Enviado; }
            set
            {
                _Enviado = value;
                OnPropertyChanged(nameof(Enviado));
            }
        }
    }
}
