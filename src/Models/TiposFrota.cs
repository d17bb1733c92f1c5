/*
 * A Realm lookup row of fleet types with a code and a description, mapped from the JSON fields
 * "codigo" and "descricao".
 */
using Realms;

namespace mibeTec.Models
{
    [Realms.Preserve(AllMembers = true)]
    public class TiposFrota : Realms.RealmObject
    {
        /// <summary>
        /// Ignored by JSON, so this key never comes from the payload and is set on the device.
        /// </summary>
        [PrimaryKey]
        [Newtonsoft.Json.JsonIgnore]
        [Realms.Preserve]
        public int Id { get; set; }
        
        [Newtonsoft.Json.JsonProperty(PropertyName = "codigo")]
        [Realms.Preserve]
        public string Codigo { get; set; }
        
        [Newtonsoft.Json.JsonProperty(PropertyName = "descricao")]
        [Realms.Preserve]
        public string Descricao { get; set; }
        
        [Realms.Preserve]
        public TiposFrota()
        {

        }
    }
}
