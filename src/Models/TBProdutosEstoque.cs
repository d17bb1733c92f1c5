/*
 * Realm-stored stock product list with code and description. The integer Id is the local primary
 * key and is excluded from JSON.
 */
using Newtonsoft.Json;
using Realms;

namespace mibeTec.Models
{
    [Preserve(AllMembers = true)]
    public class TBProdutosEstoque : RealmObject
    {
        [JsonIgnore, PrimaryKey, Preserve]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "codigo"), Preserve]
        public string Codigo { get; set; }

        [JsonProperty(PropertyName = "descricao"), Preserve]
        public string Descricao { get; set; }
        
    }
}
