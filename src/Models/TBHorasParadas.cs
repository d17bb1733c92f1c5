/*
 * Holds one stop record in the local Realm database with a dual behaviour: each property reads and
 * writes its stored column once the object is managed, and keeps a private field and raises
 * PropertyChanged while it is detached. The copy constructor builds a detached copy of an existing
 * stop whose fields can be changed outside a write transaction. Times, coordinates and the reason
 * are plain strings, and only Data is a DateTimeOffset.
 */
using System;
using Realms;
using Newtonsoft.Json;
using mibeTec.Services;

namespace mibeTec.Models
{
    /// <summary>
    /// Keeps every member, including the hand-written accessors and both constructors, from being
    /// stripped by the linker, since Realm reaches them at run time.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class TBHorasParadas : RealmObject
    {
        /// <summary>
        /// Realm needs this parameterless constructor to build objects for stored rows; field
        /// initializers still run on it, so a new unmanaged stop gets Settings.Usuario, the current
        /// time and the placeholder reason.
        /// </summary>
        [Realms.Preserve]
        public TBHorasParadas()
        {

        }

        /// <summary>
        /// Produces a detached, editable copy of a stop. Usuario is not copied, so it takes
        /// Settings.Usuario at construction.
        /// </summary>
        public TBHorasParadas(TBHorasParadas tbHorasParadas)
        {
            // The target is unmanaged, so each assignment goes to a backing field and raises
            // PropertyChanged; a managed source is read from the database field by field, so the
            // copy holds the stored values as they are at this moment.
            Numero = tbHorasParadas.Numero;
            Data = tbHorasParadas.Data;
            Hora = tbHorasParadas.Hora;
            NumeroLancamento = tbHorasParadas.NumeroLancamento;
            NumeroParada = tbHorasParadas.NumeroParada;
            Motivo = tbHorasParadas.Motivo;
            HoraInicial = tbHorasParadas.HoraInicial;
            HoraFinal = tbHorasParadas.HoraFinal;
            Observacoes = tbHorasParadas.Observacoes;
            Datasys = tbHorasParadas.Datasys;
            Horasys = tbHorasParadas.Horasys;
            Latitude = tbHorasParadas.Latitude;
            Longitude = tbHorasParadas.Longitude;
            StatusImage = tbHorasParadas.StatusImage;
            // Unlike TBHorasMaquina there is no Aberto field here, so the copy ends with the
            // status fields.
            ErrorMessage = tbHorasParadas.ErrorMessage;
        }

        /// <summary>
        /// Initialized from Settings at construction; once the object is managed the stored column
        /// is read instead, so later changes to Settings leave saved stops unchanged.
        /// </summary>
        private string _Usuario = Settings.Usuario;
        [Realms.Preserve]
        public string Usuario
        {
            // As in every property here, the getter reads the Realm column named by the string
            // once the object is managed, so that name has to match the column in the schema;
            // otherwise it returns the backing field.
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
            // A managed set writes to the database and therefore needs an open write transaction;
            // an unmanaged set only changes the field and raises PropertyChanged for bindings.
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
        /// Numero starts empty and is copied from the source; nothing else in this class assigns
        /// it.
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
        /// DateTime.Now is converted to a DateTimeOffset with the device's current offset at
        /// construction time, so a new stop is dated when it is created, not when it is stored.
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

        /// <summary>
        /// Hora is a string next to HoraInicial and HoraFinal; the three are set and copied
        /// independently.
        /// </summary>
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
        /// Starts empty; the class stores whatever the caller sets and does not check it against
        /// any entry.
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
        /// NumeroParada starts empty and is set only by callers or the copy constructor; nothing
        /// here generates or checks it.
        /// </summary>
        private string _NumeroParada = "";
        [Realms.Preserve]
        public string NumeroParada
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("NumeroParada");
                }
                else
                {
                    return _NumeroParada;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("NumeroParada", value);
                }
                else
                {
                    this._NumeroParada = value;
                    this.RaisePropertyChanged("NumeroParada");

                }
            }
        }

        /// <summary>
        /// The placeholder reason is written with a lowercase p, unlike the Clique Para Selecionar!
        /// default in TBHorasMaquina, so any comparison against this placeholder has to use this
        /// exact text.
        /// </summary>
        private string _Motivo = "Clique para Selecionar!";
        [Realms.Preserve]
        public string Motivo
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("Motivo");
                }
                else
                {
                    return _Motivo;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("Motivo", value);
                }
                else
                {
                    this._Motivo = value;
                    this.RaisePropertyChanged("Motivo");

                }
            }
        }

        /// <summary>
        /// HoraInicial and HoraFinal are independent strings that this class stores without parsing
        /// or comparing them.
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

        private string _HoraFinal = "";
        [Realms.Preserve]
        public string HoraFinal
        {
            get
            {
                if (this.IsManaged)
                {
                    return this.GetStringValue("HoraFinal");
                }
                else
                {
                    return _HoraFinal;
                }
            }
            set
            {
                if (this.IsManaged)
                {
                    this.SetStringValue("HoraFinal", value);
                }
                else
                {
                    this._HoraFinal = value;
                    this.RaisePropertyChanged("HoraFinal");

                }
            }
        }

        /// <summary>
        /// Coordinates are strings, so whatever text the caller sets is stored unchanged; both
        /// start empty.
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
        /// Datasys and Horasys start empty and are stored as given; their format is up to whoever
        /// sets them.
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

        /// <summary>
        /// Free text that starts empty and is copied with the rest of the stop.
        /// </summary>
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
        /// StatusImage and ErrorMessage start empty and are carried over by the copy constructor
        /// like the data fields.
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
    }
}
