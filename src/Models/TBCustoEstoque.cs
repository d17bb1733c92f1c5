/*
 * Realm-stored record whose Codigo and Descricao map to JSON "codigo" and "descricao", while the
 * Id primary key is excluded from serialization.
 */
using Realms;
using Newtonsoft.Json;

namespace mibeTec.Models
{
    [Preserve(AllMembers = true)]
    public class TBCustoEstoque : RealmObject
    {
        [PrimaryKey]
        [JsonIgnore]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "codigo")]
        public string Codigo { get; set; }
        [JsonProperty(PropertyName = "descricao")]
        public string Descricao { get; set; }
    }
}
