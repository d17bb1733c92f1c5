/*
 * Stores in Realm an entry of date, hour, entry number, hour-meter reading, coordinates and system
 * date and time, and builds from it a separate JSON shape. The Realm class keeps every value as a
 * string with an empty default. TBFinalizarHorasMaquinaJson copies part of it, renames keys,
 * reformats the date and adds the token from Settings. A caller fills the Realm object first and
 * converts it afterward.
 */
using Newtonsoft.Json;
using mibeTec.Services;
using Realms;
using System;

namespace mibeTec.Models
{
    public class TBFinalizarHorasMaquina : RealmObject
    {
        /// <summary>
        /// Filled from Settings.Usuario when the object is created. The copy constructor leaves it
        /// alone, so a copy takes the current setting rather than the source's user.
        /// </summary>
        public string Usuario { get; set; } = Settings.Usuario;

        /// <summary>
        /// DateTime.Now converts implicitly to a DateTimeOffset that carries the local offset.
        /// </summary>
        public DateTimeOffset Data { get; set; } = DateTime.Now;

        /// <summary>
        /// Text fields default to empty strings rather than null, and the JSON conversion reads an
        /// empty string as "no value".
        /// </summary>
        public string Hora { get; set; } = "";

        public string NumeroLancamento { get; set; } = "";

        public string HoraInicial { get; set; } = "";

        public string HorimetroInicial { get; set; } = "";

        public string Latitude { get; set; } = "";

        public string Longitude { get; set; } = "";

        public string Datasys { get; set; } = "";

        public string Horasys { get; set; } = "";

        public string StatusImage { get; set; } = "";

        public string ErrorMessage { get; set; } = "";

        public TBFinalizarHorasMaquina()
        {
        }

        /// <summary>
        /// Copies each field except Usuario, which keeps the value its initializer read.
        /// </summary>
        public TBFinalizarHorasMaquina(TBFinalizarHorasMaquina tBFinalizarHorasMaquina)
        {
            this.Data = tBFinalizarHorasMaquina.Data;
            this.Hora = tBFinalizarHorasMaquina.Hora;
            this.NumeroLancamento = tBFinalizarHorasMaquina.NumeroLancamento;
            this.HoraInicial = tBFinalizarHorasMaquina.HoraInicial;
            this.HorimetroInicial = tBFinalizarHorasMaquina.HorimetroInicial;
            this.Latitude = tBFinalizarHorasMaquina.Latitude;
            this.Longitude = tBFinalizarHorasMaquina.Longitude;
            this.Datasys = tBFinalizarHorasMaquina.Datasys;
            this.Horasys = tBFinalizarHorasMaquina.Horasys;
            this.StatusImage = tBFinalizarHorasMaquina.StatusImage;
            this.ErrorMessage = tBFinalizarHorasMaquina.ErrorMessage;
        }
    }

    public class TBFinalizarHorasMaquinaJson
    {
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; } = DateTime.Now.ToString();

        [JsonProperty(PropertyName = "horafim")]
        public string Hora { get; set; } = "";

        [JsonProperty(PropertyName = "lancamento")]
        public string NumeroLancamento { get; set; } = "";

        [JsonProperty(PropertyName = "horimetrofim")]
        public string HorimetroInicial { get; set; } = "";

        [JsonProperty(PropertyName = "latitude")]
        public string Latitude { get; set; } = "";

        [JsonProperty(PropertyName = "longitude")]
        public string Longitude { get; set; } = "";

        [JsonProperty(PropertyName = "datasys")]
        public string Datasys { get; set; } = "";

        [JsonProperty(PropertyName = "horasys")]
        public string Horasys { get; set; } = "";

        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; } = "";

        /// <summary>
        /// Usuario, HoraInicial, StatusImage and ErrorMessage have no counterpart here, so they
        /// never reach the JSON.
        /// </summary>
        public TBFinalizarHorasMaquinaJson(TBFinalizarHorasMaquina tBFinalizarHorasMaquina)
        {
            // Replaces the DateTime.Now.ToString() default with only the local date in
            // year-month-day form, so the time of day and the offset are dropped.
            Data = tBFinalizarHorasMaquina.Data.LocalDateTime.ToString("yyyy-MM-dd");

            // An empty string becomes null, so an unset field reaches the serializer as null
            // instead of "".
            Hora = tBFinalizarHorasMaquina.Hora == "" ? null : tBFinalizarHorasMaquina.Hora;

            NumeroLancamento = tBFinalizarHorasMaquina.NumeroLancamento == "" ? null : tBFinalizarHorasMaquina.NumeroLancamento;

            // The source's HorimetroInicial goes out under the key horimetrofim, just as Hora goes
            // out as horafim.
            HorimetroInicial = tBFinalizarHorasMaquina.HorimetroInicial == "" ? null : tBFinalizarHorasMaquina.HorimetroInicial;

            Latitude = tBFinalizarHorasMaquina.Latitude == "" ? null : tBFinalizarHorasMaquina.Latitude;

            Longitude = tBFinalizarHorasMaquina.Longitude == "" ? null : tBFinalizarHorasMaquina.Longitude;

            Datasys = tBFinalizarHorasMaquina.Datasys == "" ? null : tBFinalizarHorasMaquina.Datasys;

            Horasys = tBFinalizarHorasMaquina.Horasys == "" ? null : tBFinalizarHorasMaquina.Horasys;

            // Read from Settings when the JSON object is built, not taken from the stored record.
            Token = Settings.Token;
        }
    }
}
