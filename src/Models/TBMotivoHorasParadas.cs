/*
 * Realm-stored stop reasons. The stop payload looks up a reason's Descricao to send its Codigo.
 */
using Newtonsoft.Json;
using Realms;

namespace mibeTec.Models
{
    [Preserve(AllMembers = true)]
    public class TBMotivoHorasParadas : RealmObject
    {
        /// <summary>
        /// The local Id is the Realm key and is never serialized.
        /// </summary>
        [JsonIgnore, PrimaryKey, Preserve]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "codigo"), Preserve]
        public string Codigo { get; set; }

        [JsonProperty(PropertyName = "descricao"), Preserve]
        public string Descricao { get; set; }
    }
}
