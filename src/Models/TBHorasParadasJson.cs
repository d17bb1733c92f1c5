/*
 * Turns a stored stop record into the payload sent as JSON, under the lowercase keys set on each
 * property. All values are strings. The constructor reads every value from the record except two:
 * the reason code comes from a query on the local Realm, and the token comes from Settings.
 */
using Newtonsoft.Json;
using Realms;
using System.Linq;
using mibeTec.Services;
namespace mibeTec.Models
{
    public class TBHorasParadasJson    
    {
        [JsonProperty(PropertyName = "data")]
        public string Data   { get; set; }

        [JsonProperty(PropertyName = "horaini")]
        public string Hora   { get; set; }

        [JsonProperty(PropertyName = "lancamento")]
        public string NumeroLancamento   { get; set; }

        [JsonProperty(PropertyName = "parada")]
        public string NumeroParada   { get; set; }

        [JsonProperty(PropertyName = "motivo")]
        public string Motivo { get; set; }

        [JsonProperty(PropertyName = "horafim")]
        public string HoraFinal { get; set; }

        [JsonProperty(PropertyName = "horimetroFinal")]
        public string HorimetroFinal { get; set; }

        [JsonProperty(PropertyName = "observacoes")]
        public string Observacoes { get; set; }

        [JsonProperty(PropertyName = "latitude")]
        public string Latitude { get; set; }

        [JsonProperty(PropertyName = "longitude")]
        public string Longitude   { get; set; }

        [JsonProperty(PropertyName = "datasys")]
        public string Datasys { get; set; }

        [JsonProperty(PropertyName = "horasys")]
        public string Horasys { get; set; }

        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "responsavel")]
        public string Responsavel { get; set; }

        /// <summary>
        /// Builds the wire shape of a stored stop: the reason goes as the code of the row whose
        /// description the screen stored, and empty fields go as null.
        /// </summary>
        public TBHorasParadasJson(TBHorasParadas horasParadas)
        {
            var realm = Realm.GetInstance(Settings.RealmConfig);
            // Only the calendar day of the local time is kept. For example, a value of 2:30 local
            // time becomes "yyyy-MM-dd" of that local day, and the time of day is dropped.
            Data = horasParadas.Data.LocalDateTime.ToString("yyyy-MM-dd");
            // Only an exact empty string becomes null. A null value stays null, and whitespace
            // passes through unchanged. The same rule applies to each mapping below.
            Hora = horasParadas.Hora == "" ? null : horasParadas.Hora;
            NumeroLancamento = horasParadas.NumeroLancamento == "" ? null : horasParadas.NumeroLancamento;
            NumeroParada = horasParadas.NumeroParada == "" ? null : horasParadas.NumeroParada;
            // If no reason row has this description, FirstOrDefault yields null and ?. leaves
            // Motivo null. If several rows share the description, the first one returned supplies
            // the code.
            Motivo = realm.All<TBMotivoHorasParadas>().Where(x => x.Descricao == horasParadas.Motivo).FirstOrDefault()?.Codigo;
            HoraFinal = horasParadas.HoraFinal == "" ? null : horasParadas.HoraFinal;
            Observacoes = horasParadas.Observacoes == "" ? null : horasParadas.Observacoes;
            Latitude = horasParadas.Latitude == "" ? null : horasParadas.Latitude;
            Longitude = horasParadas.Longitude == "" ? null : horasParadas.Longitude;
            Datasys = horasParadas.Datasys == "" ? null : horasParadas.Datasys;
            Horasys = horasParadas.Horasys == "" ? null : horasParadas.Horasys;
            // The token is taken from Settings when the object is built, not from the stored
            // record.
            Token = Settings.Token;
            // The record's user goes out under the "responsavel" key.
            Responsavel = horasParadas.Usuario == "" ? null : horasParadas.Usuario;
        }
    }
}
