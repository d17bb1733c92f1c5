/*
 * Holds a sugarcane-entry record in Realm and turns it into the payload sent as JSON.
 * TBEntradaCana stores every field as entered, with fund, mill and fleets kept as their
 * descriptions. TBEntradaCanaJson takes one such record and opens a realm through
 * Settings.RealmConfig. It swaps each description for the matching code from the lookup tables,
 * formats the date and wraps the photo as a data URI. The realm configuration therefore has to be
 * set, and the lookup tables filled, before the conversion runs.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Realms;
using mibeTec.Services;

namespace mibeTec.Models
{
    [Preserve(AllMembers = true)]
    public class TBEntradaCana : RealmObject
    {
        public TBEntradaCana()
        {
        }
        /// <summary>
        /// Copies every property one by one into a new object, which no realm manages until it is
        /// added, so it can be changed without a write transaction. A property added to the class
        /// must also be copied here, or the copy silently loses it.
        /// </summary>
        public TBEntradaCana(TBEntradaCana entradaCana)
        {
            this.Numero = entradaCana.Numero;
            this.Data = entradaCana.Data;
            this.Fundo = entradaCana.Fundo;
            this.Fundodesc = entradaCana.Fundodesc;
            this.Talhao = entradaCana.Talhao;
            this.Usina = entradaCana.Usina;
            this.Username = entradaCana.Username;
            this.Usinadesc = entradaCana.Usinadesc;
            this.Quantidade = entradaCana.Quantidade;
            this.Quantidadec = entradaCana.Quantidadec;
            this.Quantidader = entradaCana.Quantidader;
            this.Quantidadet = entradaCana.Quantidadet;
            this.Frotac = entradaCana.Frotac;
            this.Frotar = entradaCana.Frotar;
            this.Frotat = entradaCana.Frotat;
            this.Km = entradaCana.Km;
            this.Token = entradaCana.Token;
            this.Foto = entradaCana.Foto;
            this.StatusImage = entradaCana.StatusImage;
            this.ErrorMessage = entradaCana.ErrorMessage;
        }
        public string Numero { get; set; }
        /// <summary>
        /// Kept with its offset. It becomes a plain local date only when it is turned into the JSON
        /// payload.
        /// </summary>
        public DateTimeOffset Data { get; set; }
        public string Fundo { get; set; }
        public string Fundodesc { get; set; }
        public string Talhao { get; set; }
        public string Usina { get; set; }
        public string Username { get; set; }
        public string Usinadesc { get; set; }
        public string Quantidade { get; set; }
        public string Quantidadec { get; set; }
        public string Quantidader { get; set; }
        public string Quantidadet { get; set; }
        public string Frotac { get; set; }
        public string Frotar { get; set; }
        public string Frotat { get; set; }
        public string Km { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Holds the photo as bare base64 text. The data-URI prefix is added only in
        /// TBEntradaCanaJson.
        /// </summary>
        public string Foto { get; set; }
        public string StatusImage { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Outgoing JSON shape. StatusImage, ErrorMessage, Fundodesc and Usinadesc are not carried
    /// over, and fund, mill and fleets become codes rather than descriptions.
    /// </summary>
    public class TBEntradaCanaJson
    {
        public TBEntradaCanaJson(TBEntradaCana entradaCana)
        {
            // The lookups below all read from this one realm instance. A description with no exact
            // match in its table makes the field null instead of throwing, because of
            // FirstOrDefault and ?.
            var realm = Realm.GetInstance(Settings.RealmConfig);
            this.Numero = entradaCana.Numero;
            // The entry's instant is converted to the device's local time zone before the time is
            // dropped. Near midnight, that local date can therefore differ from the date at the
            // stored offset.
            this.Data = entradaCana.Data.LocalDateTime.ToString("yyyy-MM-dd");
            // The Fundo field holds a description, which is matched exactly against
            // TBFundoAgricola.Descricao and replaced by that row's Codigo.
            this.Fundo = realm.All<TBFundoAgricola>().Where(x => x.Descricao == entradaCana.Fundo).FirstOrDefault()?.Codigo;
            // Returns Descricao, not a code, so the value sent is the same text as entered. It is
            // null when no TBTalhoes row has that description.
            this.Talhao = realm.All<TBTalhoes>().Where(x => x.Descricao == entradaCana.Talhao).FirstOrDefault()?.Descricao;
            // Looks up the mill by Usinadesc rather than Usina, so only the description field
            // decides the code sent.
            this.Usina = realm.All<TBUsinas>().Where(x => x.Descricao == entradaCana.Usinadesc).FirstOrDefault()?.Codigo;
            this.Quantidade = entradaCana.Quantidade;
            this.Quantidadec = entradaCana.Quantidadec;
            this.Quantidader = entradaCana.Quantidader;
            this.Quantidadet = entradaCana.Quantidadet;
            // All three fleet fields go through the same TBFrotas table. If two rows share a
            // description, the first one the query returns supplies the code.
            this.Frotac = realm.All<TBFrotas>().Where(x => x.Descricao == entradaCana.Frotac).FirstOrDefault()?.Codigo;
            this.Frotar = realm.All<TBFrotas>().Where(x => x.Descricao == entradaCana.Frotar).FirstOrDefault()?.Codigo;
            this.Frotat = realm.All<TBFrotas>().Where(x => x.Descricao == entradaCana.Frotat).FirstOrDefault()?.Codigo;
            this.Km = entradaCana.Km;
            this.Username = entradaCana.Username;
            this.Token = entradaCana.Token;
            // If Foto is null, concatenation treats it as empty, so the payload carries only the
            // prefix.
            this.Foto = "data:image/jpg;base64," + entradaCana.Foto;
        }

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }
        [JsonProperty(PropertyName = "numero")]
        public string Numero { get; set; }
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }
        [JsonProperty(PropertyName = "fundo")]
        public string Fundo { get; set; }
        [JsonProperty(PropertyName = "talhao")]
        public string Talhao { get; set; }
        [JsonProperty(PropertyName = "usina")]
        public string Usina { get; set; }
        [JsonProperty(PropertyName = "quantidade")]
        public string Quantidade { get; set; }
        [JsonProperty(PropertyName = "quantidadec")]
        public string Quantidadec { get; set; }
        [JsonProperty(PropertyName = "quantidader")]
        public string Quantidader { get; set; }
        [JsonProperty(PropertyName = "quantidadet")]
        public string Quantidadet { get; set; }
        [JsonProperty(PropertyName = "frotac")]
        public string Frotac { get; set; }
        [JsonProperty(PropertyName = "frotar")]
        public string Frotar { get; set; }
        [JsonProperty(PropertyName = "frotat")]
        public string Frotat { get; set; }
        [JsonProperty(PropertyName = "km")]
        public string Km { get; set; }
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }
        [JsonProperty(PropertyName = "foto")]
        public string Foto { get; set; }
    }
}
