/*
 * Realm-stored operation types with code and description. The local integer Id is the primary key
 * and is skipped when serializing.
 */
using Newtonsoft.Json;
using Realms;

namespace mibeTec.Models
{
    [Preserve(AllMembers = true)]
    public class TBTiposOperacao : RealmObject
    {
        [JsonIgnore, PrimaryKey, Preserve]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "codigo"), Preserve]
        public string Codigo { get; set; }

        [JsonProperty(PropertyName = "descricao"), Preserve]
        public string Descricao { get; set; }
        
    }
}
