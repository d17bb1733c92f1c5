/*
 * Realm-stored record whose code and description map to lowercase JSON keys, while its integer
 * primary key stays out of JSON.
 */
using Newtonsoft.Json;
using Realms;

namespace mibeTec.Models
{
    public class TBFundoAgricola: RealmObject
    {
        [PrimaryKey, JsonIgnore]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "codigo")]
        public string Codigo { get; set; }

        [JsonProperty(PropertyName = "descricao")]
        public string Descricao { get; set; }
    }
}
