/*
 * Holds a machine-hours entry in the local Realm database and turns it into the JSON body that
 * carries it out. TBHorasMaquina is a Realm object whose every property reads and writes the
 * stored column once the object is managed, and keeps a private field and raises PropertyChanged
 * while it is still detached. The copy constructor produces such a detached copy whose fields can
 * change without a write transaction. TBHorasMaquinaJson is built from an entry: it formats the
 * date, turns empty strings into null, swaps the four selected descriptions for the matching
 * lookup codes through a Realm query, and adds the token from Settings.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Realms;
using mibeTec.Services;

namespace mibeTec.Models
{
    /// <summary>
    /// Wire form of a TBHorasMaquina with every field a string; Numero, Usuario, HoraInicial,
    /// StatusImage, ErrorMessage and Aberto have no counterpart here, so they never go out in this
    /// shape.
    /// </summary>
    public class TBHorasMaquinaJson
    {
        /// <summary>
        /// Carries only the calendar day of Data, as yyyy-MM-dd in the device's local time, with no
        /// time or offset part.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "data")]
        public string Data { get; set; }

        /// <summary>
        /// The horaini key is filled from the entry's Hora, not from its HoraInicial property.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "horaini")]
        public string Hora { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "lancamento")]
        public string NumeroLancamento { get; set; }

        /// <summary>
        /// Operador, Frota, Operacao and FundoAgricola hold lookup codes here, while the entity
        /// holds the descriptions shown on screen.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "operador")]
        public string Operador { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "frota")]
        public string Frota{ get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "operacao")]
        public string Operacao { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "fundo")]
        public string FundoAgricola { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "horimetroini")]
        public string HorimetroInicial { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "observacoes")]
        public string Observacoes { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "latitude")]
        public string Latitude { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "longitude")]
        public string Longitude { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "datasys")]
        public string Datasys { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "horasys")]
        public string Horasys { get; set; }

        /// <summary>
        /// Not part of the stored entry; the constructor reads it from Settings at the moment the
        /// object is built.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "token")]
        public string Token { get; set; }

        /// <summary>
        /// Builds the wire shape of a stored session: lookups go as the code of the row whose
        /// description the screen stored, and empty fields go as null.
        /// </summary>
        public TBHorasMaquinaJson(TBHorasMaquina horasMaquina)
        {
            // One Realm instance serves all four lookups below, which read the lookup tables as
            // they are stored on this device when the constructor runs.
            var realm = Realm.GetInstance(Settings.RealmConfig);
            // LocalDateTime shifts the stored offset to the device's zone before formatting, so
            // near midnight the day can differ from the stored one: 01:00 at +00:00 read on a
            // device at -03:00 becomes 22:00 of the previous day.
            Data = horasMaquina.Data.LocalDateTime.ToString("yyyy-MM-dd");
            // Only the exact empty string becomes null; a null value passes through as null, and a
            // blank such as a single space is sent as is. The same rule holds for every plain text
            // field below.
            Hora = horasMaquina.Hora == "" ? null : horasMaquina.Hora;
            NumeroLancamento = horasMaquina.NumeroLancamento == "" ? null : horasMaquina.NumeroLancamento;
            // Matches the stored description exactly, case included; when no TBOperadores row
            // matches, such as while the field still holds the placeholder text and no row carries
            // it, the ?. yields null, and when several rows share a description the first one the
            // query returns wins.
            Operador = realm.All<TBOperadores>().Where(x => x.Descricao == horasMaquina.Operador).FirstOrDefault()?.Codigo;
            // Same exact-description lookup against TBFrotas; an unmatched Frota goes out as null.
            Frota = realm.All<TBFrotas>().Where(x => x.Descricao == horasMaquina.Frota).FirstOrDefault()?.Codigo;
            Operacao = realm.All<TBTiposOperacao>().Where(x => x.Descricao == horasMaquina.Operacao).FirstOrDefault()?.Codigo;
            // When no TBFundoAgricola row carries the stored description, this code is null as
            // well.
            FundoAgricola = realm.All<TBFundoAgricola>().Where(x => x.Descricao == horasMaquina.FundoAgricola).FirstOrDefault()?.Codigo;
            HorimetroInicial = horasMaquina.HorimetroInicial == "" ? null : horasMaquina.HorimetroInicial;
            Observacoes = horasMaquina.Observacoes == "" ? null : horasMaquina.Observacoes;
            Latitude = horasMaquina.Latitude == "" ? null : horasMaquina.Latitude;
            Longitude = horasMaquina.Longitude == "" ? null : horasMaquina.Longitude;
            Datasys = horasMaquina.Datasys == "" ? null : horasMaquina.Datasys;
            Horasys = horasMaquina.Horasys == "" ? null : horasMaquina.Horasys;
            // Taken from Settings at build time, so an entry serialized after the token changes
            // carries the new token.
            Token = Settings.Token;
        }

    }

    /// <summary>
    /// Preserve with AllMembers keeps every member, including the hand-written accessors and the
    /// parameterless constructor, from being stripped by the linker, since Realm reaches them at
    /// run time.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class TBHorasMaquina : RealmObject
    {
        /// <summary>
        /// Initialized from Settings.Usuario when the object is built; a managed object ignores
        /// this field and reads the stored column, so later changes to Settings leave saved entries
        /// unchanged.
        /// </summary>
        private string _Usuario = Settings.Usuario;
        [Realms.Preserve]
        public string Usuario
        {
            // Every property follows this pattern: a managed object reads the Realm column named
            // by the string, which has to match the column name in the schema, and an unmanaged
            // one reads its backing field.
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Usuario");
                }
                else
                {
                    return _Usuario;
                }
            }
            // Setting a managed object writes straight to the database and, as with any Realm
            // write, has to happen inside a write transaction; an unmanaged object only updates
            // the field and raises PropertyChanged so bindings see the change.
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Usuario", value);
                }
                else
                {
                    this._Usuario = value;
                    this.RaisePropertyChanged("Usuario");

                }
            }
        }

        /// <summary>
        /// Numero starts empty; apart from the copy constructor nothing here sets it, and it has no
        /// field in the JSON form.
        /// </summary>
        private string _Numero = "";
        [Realms.Preserve]
        public string Numero
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Numero");
                }
                else
                {
                    return _Numero;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Numero", value);
                }
                else
                {
                    this._Numero = value;
                    this.RaisePropertyChanged("Numero");

                }
            }
        }

        /// <summary>
        /// DateTime.Now converts to a DateTimeOffset carrying the device's current offset, and is
        /// taken when the object is constructed, not when it is saved.
        /// </summary>
        private DateTimeOffset _Data = DateTime.Now;
        [Realms.Preserve]
        public DateTimeOffset Data
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetDateTimeOffsetValue("Data");
                }
                else
                {
                    return _Data;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetDateTimeOffsetValue("Data", value);
                }
                else
                {
                    this._Data = value;
                    this.RaisePropertyChanged("Data");

                }
            }
        }

        private string _Hora = "";
        [Realms.Preserve]
        public string Hora
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Hora");
                }
                else
                {
                    return _Hora;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Hora", value);
                }
                else
                {
                    this._Hora = value;
                    this.RaisePropertyChanged("Hora");

                }
            }
        }

        /// <summary>
        /// Sent under the lancamento key, with an empty value becoming null.
        /// </summary>
        private string _NumeroLancamento = "";
        [Realms.Preserve]
        public string NumeroLancamento
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("NumeroLancamento");
                }
                else
                {
                    return _NumeroLancamento;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("NumeroLancamento", value);
                }
                else
                {
                    this._NumeroLancamento = value;
                    this.RaisePropertyChanged("NumeroLancamento");

                }
            }
        }

        /// <summary>
        /// New entries start with this placeholder, as do Frota and Operacao; if it is never
        /// replaced it is stored and looked up like any chosen description.
        /// </summary>
        private string _Operador = "Clique Para Selecionar!";
        [Realms.Preserve]
        public string Operador
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Operador");
                }
                else
                {
                    return _Operador;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Operador", value);
                }
                else
                {
                    this._Operador = value;
                    this.RaisePropertyChanged("Operador");

                }
            }
        }

        private string _Frota = "Clique Para Selecionar!";
        [Realms.Preserve]
        public string Frota
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Frota");
                }
                else
                {
                    return _Frota;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Frota", value);
                }
                else
                {
                    this._Frota = value;
                    this.RaisePropertyChanged("Frota");

                }
            }
        }

        private string _Operacao = "Clique Para Selecionar!";
        [Realms.Preserve]
        public string Operacao
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Operacao");
                }
                else
                {
                    return _Operacao;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Operacao", value);
                }
                else
                {
                    this._Operacao = value;
                    this.RaisePropertyChanged("Operacao");

                }
            }
        }

        private string _FundoAgricola = "";
        [Realms.Preserve]
        public string FundoAgricola
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("FundoAgricola");
                }
                else
                {
                    return _FundoAgricola;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("FundoAgricola", value);
                }
                else
                {
                    this._FundoAgricola = value;
                    this.RaisePropertyChanged("FundoAgricola");

                }
            }
        }

        /// <summary>
        /// Kept as a string separate from Hora; nothing in this file parses either one as a time.
        /// </summary>
        private string _HoraInicial = "";
        [Realms.Preserve]
        public string HoraInicial
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("HoraInicial");
                }
                else
                {
                    return _HoraInicial;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("HoraInicial", value);
                }
                else
                {
                    this._HoraInicial = value;
                    this.RaisePropertyChanged("HoraInicial");

                }
            }
        }

        /// <summary>
        /// Kept as text, so the value is sent exactly as typed, with no numeric parsing or range
        /// check here.
        /// </summary>
        private string _HorimetroInicial = "";
        [Realms.Preserve]
        public string HorimetroInicial
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("HorimetroInicial");
                }
                else
                {
                    return _HorimetroInicial;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("HorimetroInicial", value);
                }
                else
                {
                    this._HorimetroInicial = value;
                    this.RaisePropertyChanged("HorimetroInicial");

                }
            }
        }

        /// <summary>
        /// Latitude and Longitude are stored as strings, so whatever formatting or decimal
        /// separator the caller used reaches the JSON unchanged.
        /// </summary>
        private string _Latitude = "";
        [Realms.Preserve]
        public string Latitude
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Latitude");
                }
                else
                {
                    return _Latitude;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Latitude", value);
                }
                else
                {
                    this._Latitude = value;
                    this.RaisePropertyChanged("Latitude");

                }
            }
        }

        private string _Longitude = "";
        [Realms.Preserve]
        public string Longitude
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Longitude");
                }
                else
                {
                    return _Longitude;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Longitude", value);
                }
                else
                {
                    this._Longitude = value;
                    this.RaisePropertyChanged("Longitude");

                }
            }
        }

        /// <summary>
        /// Datasys and Horasys are free strings set by callers; they are sent as given, with only
        /// the empty string turned into null.
        /// </summary>
        private string _Datasys = "";
        [Realms.Preserve]
        public string Datasys
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Datasys");
                }
                else
                {
                    return _Datasys;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Datasys", value);
                }
                else
                {
                    this._Datasys = value;
                    this.RaisePropertyChanged("Datasys");

                }
            }
        }

        private string _Horasys = "";
        [Realms.Preserve]
        public string Horasys
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Horasys");
                }
                else
                {
                    return _Horasys;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Horasys", value);
                }
                else
                {
                    this._Horasys = value;
                    this.RaisePropertyChanged("Horasys");

                }
            }
        }

        private string _Observacoes = "";
        [Realms.Preserve]
        public string Observacoes
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Observacoes");
                }
                else
                {
                    return _Observacoes;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Observacoes", value);
                }
                else
                {
                    this._Observacoes = value;
                    this.RaisePropertyChanged("Observacoes");

                }
            }
        }

        /// <summary>
        /// StatusImage and ErrorMessage stay on the device: they are copied with the entry but left
        /// out of the JSON form.
        /// </summary>
        private string _StatusImage = "";
        [Realms.Preserve]
        public string StatusImage
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("StatusImage");
                }
                else
                {
                    return _StatusImage;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("StatusImage", value);
                }
                else
                {
                    this._StatusImage = value;
                    this.RaisePropertyChanged("StatusImage");

                }
            }
        }

        private string _ErrorMessage = "";
        [Realms.Preserve]
        public string ErrorMessage
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("ErrorMessage");
                }
                else
                {
                    return _ErrorMessage;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("ErrorMessage", value);
                }
                else
                {
                    this._ErrorMessage = value;
                    this.RaisePropertyChanged("ErrorMessage");

                }
            }
        }

        /// <summary>
        /// Aberto defaults to false; the copy constructor copies it, so an edited copy of the open
        /// entry stays open.
        /// </summary>
        private bool _Aberto;
        [Realms.Preserve]
        public bool Aberto
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetBooleanValue("Aberto");
                }
                else
                {
                    return _Aberto;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetBooleanValue("Aberto", value);
                }
                else
                {
                    this._Aberto = value;
                    this.RaisePropertyChanged("Aberto");

                }
            }
        }



        /// <summary>
        /// Realm needs a parameterless constructor to create objects for stored rows; field
        /// initializers still run here, so Usuario, Data and the placeholders get their defaults
        /// first.
        /// </summary>
        [Realms.Preserve]
        public TBHorasMaquina()
        {

        }

        /// <summary>
        /// Copies field values into a new unmanaged instance, giving an object that can be edited
        /// without a write transaction. Usuario is not copied, so the copy takes Settings.Usuario
        /// at construction.
        /// </summary>
        public TBHorasMaquina(TBHorasMaquina tBHorasMaquina)
        {
            // The new object is unmanaged, so each assignment lands in a backing field and raises
            // PropertyChanged; the source may be managed or not, and when it is managed every read
            // below comes from the database.
            Data = tBHorasMaquina.Data;
            Hora = tBHorasMaquina.Hora;
            Numero = tBHorasMaquina.Numero;
            NumeroLancamento = tBHorasMaquina.NumeroLancamento;
            Operador = tBHorasMaquina.Operador;
            Frota = tBHorasMaquina.Frota;
            Operacao = tBHorasMaquina.Operacao;
            FundoAgricola = tBHorasMaquina.FundoAgricola;
            HoraInicial = tBHorasMaquina.HoraInicial;
            HorimetroInicial = tBHorasMaquina.HorimetroInicial;
            Observacoes = tBHorasMaquina.Observacoes;
            Latitude = tBHorasMaquina.Latitude;
            Longitude = tBHorasMaquina.Longitude;
            Datasys = tBHorasMaquina.Datasys;
            Horasys = tBHorasMaquina.Horasys;
            StatusImage = tBHorasMaquina.StatusImage;
            ErrorMessage = tBHorasMaquina.ErrorMessage;
            Aberto = tBHorasMaquina.Aberto;

        }
    }
}
