/*
 * Finalizes a machine-hours entry by building or editing a TBFinalizarHorasMaquina record, which
 * the bound properties read and write directly, then checking it in two steps and storing it in
 * Realm. SalvarCmd only validates, and when every check passes it sets btnIsvisible so the confirm
 * button appears. BtnConfirmarCmd runs the same checks and then writes. A new record is stored in
 * one transaction that also closes an open TBHorasMaquina and removes its TBChaves entry, while an
 * edited record replaces the original. For a record already marked sent, both commands only
 * navigate back.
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
    public class FinalizarHorasMaquinaViewModel : BaseViewModel
    {
        /// <summary>
        /// The record on the form: every bound property below reads and writes this object, so it
        /// holds the whole form state until it is written to Realm.
        /// </summary>
        private TBFinalizarHorasMaquina _TBFinalizarHorasMaquina;
        private readonly TBFinalizarHorasMaquina _AntigoTBFinalizarHorasMaquina;
        /// <summary>
        /// Fixed by the constructor that was used, false for a new record and true for an edit, and
        /// it chooses the branch taken inside the write transaction.
        /// </summary>
        private readonly Boolean Edicao;

        private int _QuantidadeIndice = -1;
        private bool _btnIsvisible;
        /// <summary>
        /// True when the record was opened already sent, which turns both commands into plain
        /// navigation back.
        /// </summary>
        private bool _Enviado;

        public Command SalvarCommand { get; private set; }
        public Command BtnConfirmarCommand { get; private set; }

        /// <summary>
        /// Starts a new record for the given entry number, stamped with the current date and time.
        /// Hora uses invariant HH:mm, so 2:05 p.m. becomes "14:05", which the save regex accepts,
        /// and Horasys copies it.
        /// </summary>
        public FinalizarHorasMaquinaViewModel(string chave)
        {
            _TBFinalizarHorasMaquina = new TBFinalizarHorasMaquina();
            Data = DateTime.Now;
            Hora = DateTime.Now.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            Datasys = Data.ToString("yyyy-MM-dd");
            Horasys = Hora;
            _TBFinalizarHorasMaquina.Usuario = Settings.Usuario;
            _TBFinalizarHorasMaquina.NumeroLancamento = chave;
            Enviado = false;
            Edicao = false;
            Init();
        }

        /// <summary>
        /// The constructor for editing works on a copy of the record. The original is kept in
        /// _AntigoTBFinalizarHorasMaquina so that saving can swap it for the copy.
        /// </summary>
        public FinalizarHorasMaquinaViewModel(TBFinalizarHorasMaquina finalizarHorasMaquina)
        {
            _AntigoTBFinalizarHorasMaquina = finalizarHorasMaquina;
            _TBFinalizarHorasMaquina = new TBFinalizarHorasMaquina(finalizarHorasMaquina);
            // Only the exact StatusImage "sent.png" marks the record as sent. Saving sets
            // "saved.png", so a saved but unsent record stays editable.
            Enviado = finalizarHorasMaquina.StatusImage == "sent.png";
            Edicao = true;
            Init();
        }

        private void Init()
        {
            Title = "Finalizar Horas Máquina";

            btnIsvisible = false;

            SalvarCommand = new Command(() => SalvarCmd(), () => !IsBusy);
            BtnConfirmarCommand = new Command(() => BtnConfirmarCmd(), () => !IsBusy);
        }

        /// <summary>
        /// First step of saving. It checks the fields in order, stops at the first failure with an
        /// alert, and when all pass it only reveals the confirm button without writing anything.
        /// </summary>
        private async void SalvarCmd()
        {
            IsBusy = true;

            if (Enviado)
            {
                await Application.Current.MainPage.Navigation.PopAsync();
                return;
            }

            // Accepts exactly two-digit hours 00 to 23 and minutes 00 to 59: "09:30" and "23:59"
            // pass, while "9:30" and "24:00" fail.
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

            // Whitespace-only input counts as missing here, while NumeroLancamento above is
            // checked only for null or empty.
            if (string.IsNullOrWhiteSpace(HorimetroFinal))
            {
                await DisplayAlert("Erro", "Necessário informar o Horimetro Final.", "ok");
                IsBusy = false;
                return;
            }
            btnIsvisible = true;
            IsBusy = false;
        }

        /// <summary>
        /// Second step of saving. It repeats the checks of SalvarCmd, so fields changed after the
        /// first step are checked again, and then writes the record.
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

            if (string.IsNullOrWhiteSpace(HorimetroFinal))
            {
                await DisplayAlert("Erro", "Necessário informar o Horimetro Final.", "ok");
                IsBusy = false;
                return;
            }

            try
            {
                // Marks the record saved and clears any earlier error, so HasError is false for
                // it.
                _TBFinalizarHorasMaquina.StatusImage = "saved.png";
                _TBFinalizarHorasMaquina.ErrorMessage = "";

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                TBHorasMaquina horasMaquina = null;
                TBChaves chave = null;
                // For a new record, the open TBHorasMaquina and its key are looked up before the
                // transaction. First throws when none exists, which goes to the catch and shows
                // the generic error with nothing written. The record closed is the first open one
                // found, not one matched by this record's NumeroLancamento.
                if (!Edicao)
                {
                    horasMaquina = realm.All<TBHorasMaquina>().Where(x => x.Aberto == true).First();
                    chave = realm.All<TBChaves>().Where(x => x.Chave == horasMaquina.NumeroLancamento).First();
                }

                // One Realm transaction, so the add, the close and the key removal commit together
                // or not at all.
                realm.Write(() =>
                {
                    if (Edicao)
                    {
                        // Edit: the original is removed and the copy is added in its place within
                        // the same transaction.
                        realm.Remove(_AntigoTBFinalizarHorasMaquina);
                        realm.Add(_TBFinalizarHorasMaquina, false);
                    }
                    else
                    {
                        // New record: added with update set, so an existing object with the same
                        // primary key is overwritten rather than raising an error.
                        realm.Add(_TBFinalizarHorasMaquina, true);
                        horasMaquina.Aberto = false;
                        realm.Remove(chave);
                    }
                });
                // The stop-hours counter is reset only after a finalizing write succeeds. A failed
                // write or an edit leaves it untouched.
                if (!Edicao)
                    Settings.NumeroHorasParada = 0;
                await DisplayAlert("Sucesso", "Dados salvos com Sucesso!", "ok");
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                await DisplayAlert("Erro", "Ocorreu um erro, tente novamente.", "ok");
                IsBusy = false;
            }
            // Runs after success (once the page has already been popped) and also after the catch.
            btnIsvisible = true;
            IsBusy = false;
        }

        #region props

        public string NumeroLancamento
        {
            get { return _TBFinalizarHorasMaquina.NumeroLancamento; }
            set
            {
                _TBFinalizarHorasMaquina.NumeroLancamento = value;
                OnPropertyChanged(nameof(NumeroLancamento));
            }
        }

        public DateTime Data
        {
            // Data is kept on the record as an offset value and read back as local time.
            get { return _TBFinalizarHorasMaquina.Data.LocalDateTime; }
            set
            {
                _TBFinalizarHorasMaquina.Data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        public string Hora
        {
            get { return _TBFinalizarHorasMaquina.Hora; }
            set
            {
                _TBFinalizarHorasMaquina.Hora = value;
                OnPropertyChanged(nameof(Hora));
            }
        }

        /// <summary>
        /// HorimetroFinal reads and writes the record's HorimetroInicial field.
        /// </summary>
        public string HorimetroFinal
        {
            get { return _TBFinalizarHorasMaquina.HorimetroInicial; }
            set
            {
                _TBFinalizarHorasMaquina.HorimetroInicial = value;
                OnPropertyChanged(nameof(HorimetroFinal));
            }
        }

        public string Datasys
        {
            get { return _TBFinalizarHorasMaquina.Datasys; }
            set
            {
                _TBFinalizarHorasMaquina.Datasys = value;
                OnPropertyChanged(nameof(Datasys));
            }
        }

        public string Horasys
        {
            get { return _TBFinalizarHorasMaquina.Horasys; }
            set
            {
                _TBFinalizarHorasMaquina.Horasys = value;
                OnPropertyChanged(nameof(Horasys));
            }
        }

        public string Latitude
        {
            get { return _TBFinalizarHorasMaquina.Latitude; }
            set
            {
                _TBFinalizarHorasMaquina.Latitude = value;
                OnPropertyChanged(nameof(Latitude));
            }
        }

        public string Longitude
        {
            get { return _TBFinalizarHorasMaquina.Longitude; }
            set
            {
                _TBFinalizarHorasMaquina.Longitude = value;
                OnPropertyChanged(nameof(Longitude));
            }
        }

        public string ErrorMessage { get { return _TBFinalizarHorasMaquina.ErrorMessage; } }
        /// <summary>
        /// True only when ErrorMessage has non-whitespace text; ErrorMessage has no setter here and
        /// changes only through the record.
        /// </summary>
        public bool HasError { get { return !string.IsNullOrWhiteSpace(_TBFinalizarHorasMaquina.ErrorMessage); } }

        public int QuantidadeIndice
        {
            get => _QuantidadeIndice;
            set
            {
                _QuantidadeIndice = value;
                OnPropertyChanged(nameof(QuantidadeIndice));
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
