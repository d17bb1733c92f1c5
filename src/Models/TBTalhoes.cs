/*
 * Realm-stored list of plots, each identified by fundo and numero plus a description. The integer
 * Id is the local key and never serialized.
 */
using Newtonsoft.Json;
using Realms;

namespace mibeTec.Models
{
    [Preserve(AllMembers = true)]
    public class TBTalhoes : RealmObject
    {
        [JsonIgnore, PrimaryKey, Preserve]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "fundo"), Preserve]
        public string Fundo { get; set; }

        [JsonProperty(PropertyName = "numero"), Preserve]
        public string Numero { get; set; }

        /// <summary>
        /// This description is read from and written to the JSON key "talhao".
        /// </summary>
        [JsonProperty(PropertyName = "talhao"), Preserve]
        public string Descricao { get; set; }
        
    }
}
