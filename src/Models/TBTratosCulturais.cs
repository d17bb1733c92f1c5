/*
 * Holds one crop-treatment record as a Realm object and turns it into the JSON body the server
 * expects. The screen fills TBTratosCulturais with text, storing four lookups (farm, event, stock
 * cost, stock product) by their description. The copy constructor clones a record's values into a
 * new object. TBTratosCulturaisJson reads a stored record, swaps each lookup description for the
 * matching row's code, turns empty strings into null and adds the current token.
 */
using System;
using System.Linq;
namespace mibeTec.Models
{
    [Realms.Preserve(AllMembers = true)]
    public class TBTratosCulturais : Realms.RealmObject
    {
        [Realms.Preserve]
        public string Usuario { get; set; } = Services.Settings.Usuario;
        [Realms.Preserve]
        public DateTimeOffset Data { get; set; } = DateTime.Now;
        [Realms.Preserve]
        public string FundoAgricola { get; set; } = "";
        [Realms.Preserve]
        public string Talhao { get; set; } = "";
        [Realms.Preserve]
        public string Evento { get; set; } = "";
        [Realms.Preserve]
        public string AreaAplicada { get; set; } = "";
        [Realms.Preserve]
        public string CustoEstoque { get; set; } = "";
        [Realms.Preserve]
        public string ProdutoEstoque { get; set; } = "";
        [Realms.Preserve]
        public string Quantidade { get; set; } = "";
        [Realms.Preserve]
        public string Observacoes { get; set; } = "";
        [Realms.Preserve]
        public string Hora { get; set; } = "";
        [Realms.Preserve]
        public string Latitude { get; set; } = "";
        [Realms.Preserve]
        public string Longitude { get; set; } = "";
        [Realms.Preserve]
        public string Datasys { get; set; } = "";
        [Realms.Preserve]
        public string Horasys { get; set; } = "";
        /// <summary>
        /// StatusImage and ErrorMessage stay on the device: the JSON shape has no fields for them.
        /// </summary>
        [Realms.Preserve]
        public string StatusImage { get; set; } = "";
        [Realms.Preserve]
        public string ErrorMessage { get; set; } = "";
        [Realms.Preserve]
        public TBTratosCulturais()
        {
        }

        /// <summary>
        /// Copies every stored value except Usuario, so the copy gets the current Settings user
        /// from the initializer rather than the source record's user.
        /// </summary>
        public TBTratosCulturais(TBTratosCulturais tBTratosCulturais)
        {
            Data = tBTratosCulturais.Data;
            Hora = tBTratosCulturais.Hora;
            FundoAgricola = tBTratosCulturais.FundoAgricola;
            Talhao = tBTratosCulturais.Talhao;
            Evento = tBTratosCulturais.Evento;
            AreaAplicada = tBTratosCulturais.AreaAplicada;
            CustoEstoque = tBTratosCulturais.CustoEstoque;
            ProdutoEstoque = tBTratosCulturais.ProdutoEstoque;
            Quantidade = tBTratosCulturais.Quantidade;
            Observacoes = tBTratosCulturais.Observacoes;
            Latitude = tBTratosCulturais.Latitude;
            Longitude = tBTratosCulturais.Longitude;
            Datasys = tBTratosCulturais.Datasys;
            Horasys = tBTratosCulturais.Horasys;
            StatusImage = tBTratosCulturais.StatusImage;
            ErrorMessage = tBTratosCulturais.ErrorMessage;
        }
    }

    public class TBTratosCulturaisJson
    {
        /// <summary>
        /// Builds the wire shape of a stored treatment: lookups go as the code of the row whose
        /// description the screen stored, and empty fields go as null.
        /// </summary>
        public TBTratosCulturaisJson(TBTratosCulturais trato)
        {
            // Opened here only for the four description-to-code lookups below.
            var realm = Realms.Realm.GetInstance(Services.Settings.RealmConfig);
            // LocalDateTime shifts the stored offset to device time before the date is cut to
            // yyyy-MM-dd, so the sent date matches the local calendar day.
            Data = trato.Data.LocalDateTime.ToString("yyyy-MM-dd");
            // The empty-string default becomes null, so an unfilled field is sent as null rather
            // than as "".
            Hora = trato.Hora == "" ? null : trato.Hora;
            // The first row whose Descricao matches wins if descriptions repeat; no match gives
            // null through ?. and sends no code.
            FundoAgricola = realm.All<TBFundoAgricola>().Where(x => x.Descricao == trato.FundoAgricola).FirstOrDefault()?.Codigo;
            Talhao = trato.Talhao == "" ? null : trato.Talhao;
            Evento = realm.All<TBEventos>().Where(x => x.Descricao == trato.Evento).FirstOrDefault()?.Codigo;
            AreaAplicada = trato.AreaAplicada == "" ? null : trato.AreaAplicada;
            CustoEstoque = realm.All<TBCustoEstoque>().Where(x => x.Descricao == trato.CustoEstoque).FirstOrDefault()?.Codigo;
            ProdutoEstoque = realm.All<TBProdutosEstoque>().Where(x => x.Descricao == trato.ProdutoEstoque).FirstOrDefault()?.Codigo;
            Quantidade = trato.Quantidade == "" ? null : trato.Quantidade;
            Observacoes = trato.Observacoes == "" ? null : trato.Observacoes;
            Latitude = trato.Latitude == "" ? null : trato.Latitude;
            Longitude = trato.Longitude == "" ? null : trato.Longitude;
            Datasys = trato.Datasys == "" ? null : trato.Datasys;
            Horasys = trato.Horasys == "" ? null : trato.Horasys;
            // Read at build time, so the token must be set in Settings before this object is made.
            Token = Services.Settings.Token;
        }

        /// <summary>
        /// Wire names differ from property names in places: FundoAgricola goes as "fundo",
        /// AreaAplicada as "area", CustoEstoque as "estoque", ProdutoEstoque as "produto".
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "data")]
        public string Data { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "hora")]
        public string Hora { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "fundo")]
        public string FundoAgricola { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "talhao")]
        public string Talhao { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "evento")]
        public string Evento { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "area")]
        public string AreaAplicada { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "estoque")]
        public string CustoEstoque { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "produto")]
        public string ProdutoEstoque { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "quantidade")]
        public string Quantidade { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "observacoes")]
        public string Observacoes { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "latitude")]
        public string Latitude { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "longitude")]
        public string Longitude { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "datasys")]
        public string Datasys { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "horasys")]
        public string Horasys { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "token")]
        public string Token { get; set; }
    }
}
