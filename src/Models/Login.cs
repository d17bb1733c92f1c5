/*
 * Declares the login payload and two key records that are stored in Realm. Login maps its three
 * properties to lowercase JSON names for Newtonsoft.Json. TBChavesEntradaCana and TBChaves each
 * persist one Chave string, read from "chave" in JSON.
 */
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Realms;

namespace mibeTec.Models
{
    class Login
    {
        [JsonProperty(PropertyName = "usuario")]
        public string Usuario { get; set; }
        [JsonProperty(PropertyName = "senha")]
        public string Senha { get; set; }
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }
    }

    [Realms.Preserve(AllMembers = true)]
    class TBChavesEntradaCana : RealmObject
    {
        [JsonProperty(PropertyName = "chave")]
        public string Chave { get; set; }
    }

    [Preserve(AllMembers = true)]
    class TBChaves : RealmObject
    {
        [JsonProperty(PropertyName = "chave")]
        public string Chave { get; set; }
    }
}
