/*
 * Realm-stored record with a code, a description, a type and three more text attributes, each
 * mapped to a lowercase JSON key.
 */
using Newtonsoft.Json;
using Realms;


namespace mibeTec.Models
{
    public class TBFrotas : RealmObject
    {
        /// <summary>
        /// Excluded from JSON, so objects deserialized from it hold 0 until the caller assigns a
        /// key.
        /// </summary>
        [PrimaryKey, JsonIgnore]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "codigo")]
        public string Codigo { get; set; }

        [JsonProperty(PropertyName = "descricao")]
        public string Descricao { get; set; }

        [JsonProperty(PropertyName = "tipo")]
        public string Tipo { get; set; }


        [JsonProperty(PropertyName = "corte")]
        public string Corte { get; set; }

        [JsonProperty(PropertyName = "reboque")]
        public string Reboque { get; set; }

        [JsonProperty(PropertyName = "transp")]
        public string Transp { get; set; }

    }
}
