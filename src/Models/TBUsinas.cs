/*
 * A Realm lookup row with a code and a description, read from the JSON fields "codigo" and
 * "descricao".
 */
using Realms;

namespace mibeTec.Models
{
    [Realms.Preserve(AllMembers = true)]
    public class TBUsinas : Realms.RealmObject
    {
        /// <summary>
        /// The primary key is local only: JSON ignores it, so it is never read from or written to
        /// the payload.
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
        public TBUsinas()
        {

        }
    }
}
