/*
 * Connects a mobile field app's local Realm database to a remote JSON API over HTTP, and also
 * offers a QR-code scan. Login checks the credentials, posts them, and stores the returned token
 * and user name in Settings. Every download method and two of the uploads read Settings.Token, so
 * they depend on an earlier successful login. Each Carregar method fetches one reference list and
 * replaces the matching Realm table in a single write transaction; the two key methods only top a
 * pool up to 20 rows. Each Enviar method posts every row whose StatusImage is "saved.png", sets it
 * to "sent.png" or "error.png" from the reply, and returns the error count. Failures reach callers
 * as plain Exceptions with Portuguese messages meant for the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using mibeTec.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.Connectivity;
using Realms;
using ZXing.Mobile;

namespace mibeTec.Services
{
    /// <summary>
    /// A static class with no instance state. What the calls share lives in Settings (Usuario,
    /// Senha, Token, Username, FezLogin, RealmConfig) and in the Realm file, so call order matters
    /// only through those values.
    /// </summary>
    public static class APIServices
    {
        /// <summary>
        /// Read once, when the class is first used, so changing the environment variable later has
        /// no effect in this process. Every endpoint path below begins with "/" and is appended
        /// directly, so a trailing slash here would give a double slash in every URL.
        /// </summary>
        private static readonly string BASE_URL = Environment.GetEnvironmentVariable("FIELDSYNC_API_URL") ?? "https://api.fieldsync.example";

        /// <summary>
        /// Synchronous: it blocks the calling thread on .Result until the server replies. It
        /// returns true only for a 2xx reply; every other outcome throws an Exception whose message
        /// is shown to the user. The checks run in this order: connectivity, user length, then
        /// password bounds. An offline device therefore reports the connection problem even when
        /// the input is also invalid.
        /// </summary>
        public static bool Login(string usuario, string senha)
        {
            // Only the device's network state is tested here. A connected device whose server
            // cannot be reached passes this check and fails later, inside the POST.
            if (!TemInternet())
                throw new Exception("Não foi possível fazer login. Verifique sua conexão.");

            // The rule is exactly six characters by string length, not six digits, so "12345a"
            // passes. A null usuario throws NullReferenceException here instead of the friendly
            // message.
            if (usuario.Length != 6)
                throw new Exception("Usuário deve conter 6 dígitos.");

            // Together with the next check, a password must be 1 to 20 characters long inclusive.
            // Each bound has its own message.
            if (senha.Length == 0)
                throw new Exception("Campo senha não pode estar vazio.");

            if (senha.Length > 20)
                throw new Exception("Senha deve conter no máximo 20 dígitos.");

            // The credentials are written to Settings before the request is sent. They stay stored
            // even when the server refuses the login or the network call fails.
            Settings.Usuario = usuario;
            Settings.Senha = senha;
            // Created up front so the status checks after the try block always have an object. The
            // try either replaces it with the real reply or throws.
            HttpResponseMessage response = new HttpResponseMessage();
            // Holds the parsed reply. Once the try block completes, it always contains a "detail"
            // entry, taken either from the server or from the raw body.
            Dictionary<string, string> deserializedResponse = new Dictionary<string, string>();
            try
            {
                string uri = string.Format("{0}/login", BASE_URL);
                // BaseAddress is set to the full URL, and PostAsync also receives that absolute
                // URL, so the request always goes to uri. Every method below builds its client the
                // same way.
                HttpClient client = new HttpClient() { BaseAddress = new Uri(uri) };
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                Login obj = new Login
                {
                    Usuario = usuario,
                    Senha = senha
                };

                // Null properties are left out, and names pass through LowercaseContractResolver.
                // The upload methods use the same settings, so the Login body carries its fields
                // under whatever names that resolver produces.
                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = new LowercaseContractResolver()
                };

                var serializedResult = JsonConvert.SerializeObject(obj, Formatting.None, serializerSettings);
                var postContent = new StringContent(serializedResult, System.Text.Encoding.UTF8, "application/json");

                // A blocking wait. A failure in the request surfaces wrapped in an
                // AggregateException, and the catch below passes on only that exception's message.
                response = client.PostAsync(uri, postContent).Result;
                // The body is read whatever the status code, because error replies also carry the
                // text shown to the user.
                string responseMSG = response.Content.ReadAsStringAsync().Result;
                try
                {
                    // A flat JSON object such as {"token":"…","username":"…"} fills the
                    // dictionary. A body that parses to null, such as the text null, leaves the
                    // empty dictionary in place. A body that is not a JSON object, such as plain
                    // text or an HTML page, throws and goes to the catch.
                    deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string,string>>(responseMSG) ?? deserializedResponse;
                    // From here on, "detail" is always present, and the final else branch depends
                    // on that.
                    if (!deserializedResponse.ContainsKey("detail"))
                        deserializedResponse["detail"] = responseMSG;
                }
                catch
                {
                    // A non-JSON reply is stored whole as "detail".
                    deserializedResponse["detail"] = responseMSG;
                }
            }
            catch (Exception e)
            {
                // Any failure in building the URL, posting, or reading the body becomes a plain
                // Exception carrying only the original message. The inner exception and its type
                // are dropped, so callers can only match on the text.
                throw new Exception(e.Message);
            }

            // IsSuccessStatusCode is true for codes 200 through 299.
            if (response.IsSuccessStatusCode)
            {
                // If the token's JSON value is null, the ?? throws "Erro ao fazer login!".
                // Otherwise the token is stored for the later calls that put it in their URL or
                // body.
                Settings.Token = deserializedResponse["token"] ?? throw new Exception("Erro ao fazer login!");
                // FezLogin is set only after Token and Username are stored. A reply that fails on
                // either lookup therefore leaves FezLogin unchanged.
                Settings.Username = deserializedResponse["username"];
                Settings.FezLogin = true;
                return true;
            }
            else if (response.StatusCode == HttpStatusCode.Created)
            {
                throw new Exception("Não foi possível fazer login. Tente novamente mais tarde.");
            }
            else
            {
                // An error body without a "detail" key, or an empty one, is shown as it came.
                throw new Exception("Não foi possível fazer login. " + deserializedResponse["detail"]);
            }
        }

        /// <summary>
        /// Downloads the farm fund list and replaces the TBFundoAgricola table. Every Carregar
        /// method down to CarregarUsinas repeats these steps and differs only in path, model type
        /// and error text: a GET with the token in the query, parsing of a JSON array, then delete
        /// and re-add in one write transaction. The method returns true or throws; it never returns
        /// false.
        /// </summary>
        public static async Task<bool> CarregarFundosAgricolas()
        {
            try
            {
                // The session token goes in the query string.
                string URI = BASE_URL + "/agricola/fundos?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The Realm is opened before the network call, so if it cannot be opened the
                // method stops before any request is made.
                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                // The status code is not inspected. An error reply fails the method only when its
                // body cannot be parsed as a JSON array of TBFundoAgricola.
                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                // A body of the text null gives a null List, and the foreach below then throws
                // inside the transaction.
                var List = JsonConvert.DeserializeObject<IList<TBFundoAgricola>>(responseContent);

                // If anything throws before Commit, disposing the uncommitted transaction rolls it
                // back. The RemoveAll is then undone and the previous rows stay.
                using (var trans = realm.BeginWrite())
                {
                    // A full replace: rows from earlier downloads are deleted, so an entry the
                    // server no longer returns does not survive.
                    realm.RemoveAll<TBFundoAgricola>();
                    // Ids are reassigned from 0, in the order the server sends, on every download,
                    // and any Id in the JSON is overwritten. Three items get Ids 0, 1 and 2. The
                    // same Id can point at a different record after the next sync.
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                // A forced full collection. It runs on both the success path and the failure path.
                GC.Collect();
                return true;
            }
            catch (Exception)
            {
                GC.Collect();
                // The caught exception is discarded. Callers see only this fixed message, whether
                // the network, the parsing or Realm failed.
                throw new Exception("Não foi possível carregar os fundos agrícolas.");
            }
        }
        /// <summary>
        /// The same download-and-replace flow as CarregarFundosAgricolas, for the TBTalhoes table.
        /// </summary>
        public static async Task<bool> CarregarTalhao()
        {
            try
            {
                string URI = BASE_URL + "/agricola/talhoes?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBTalhoes>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    // As in every download, rows are deleted and re-added in one transaction, so
                    // readers see either the old set or the new one.
                    realm.RemoveAll<TBTalhoes>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar os Talhões.");
            }
        }
        /// <summary>
        /// The same download-and-replace flow, for TBEventos. Ids restart at 0 on every call.
        /// </summary>
        public static async Task<bool> CarregarEventos()
        {
            try
            {
                string URI = BASE_URL + "/agricola/eventos?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBEventos>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    // Deleting before re-adding keeps the sequential Ids from colliding with rows
                    // left by the previous download.
                    realm.RemoveAll<TBEventos>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar os Eventos.");
            }
        }
        /// <summary>
        /// The same flow, for TBCustoEstoque, read from the "estoques" path.
        /// </summary>
        public static async Task<bool> CarregarCustoEstoque()
        {
            try
            {
                string URI = BASE_URL + "/agricola/estoques?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBCustoEstoque>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    // An empty JSON array leaves this table empty after the commit. A body that
                    // fails to parse leaves it untouched.
                    realm.RemoveAll<TBCustoEstoque>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar os Estoques Cadastrados.");
            }
        }
        /// <summary>
        /// The same flow, for TBProdutosEstoque, read from "produtos-estoque".
        /// </summary>
        public static async Task<bool> CarregarProdutosEstoque()
        {
            try
            {
                string URI = BASE_URL + "/agricola/produtos-estoque?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBProdutosEstoque>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<TBProdutosEstoque>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar os Produtos do Estoque.");
            }
        }
        /// <summary>
        /// The same flow, for TBOperadores.
        /// </summary>
        public static async Task<bool> CarregarOperador()
        {
            try
            {
                string URI = BASE_URL + "/agricola/operadores?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBOperadores>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<TBOperadores>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar os Operadores.");
            }
        }
        /// <summary>
        /// The same flow, for TiposFrota.
        /// </summary>
        public static async Task<bool> CarregarTipoFrota()
        {
            try
            {
                // Unlike every other endpoint in this class, this path has no "/agricola" segment.
                string URI = BASE_URL + "/tipos-frota?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TiposFrota>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<TiposFrota>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar os tipos de frota.");
            }
        }
        /// <summary>
        /// The same flow, for TBFrotas.
        /// </summary>
        public static async Task<bool> CarregarFrotas()
        {
            try
            {
                string URI = BASE_URL + "/agricola/frotas?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBFrotas>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<TBFrotas>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar as Frotas.");
            }
        }
        /// <summary>
        /// The same flow, for TBTiposOperacao.
        /// </summary>
        public static async Task<bool> CarregarTiposOperacao()
        {
            try
            {
                string URI = BASE_URL + "/agricola/tipos-operacao?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBTiposOperacao>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<TBTiposOperacao>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar os tipos de operação.");
            }
        }
        /// <summary>
        /// The same flow, for TBMotivoHorasParadas, read from the "motivo-hpa" path.
        /// </summary>
        public static async Task<bool> CarregarMotivo()
        {
            try
            {
                string URI = BASE_URL + "/agricola/motivo-hpa?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBMotivoHorasParadas>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<TBMotivoHorasParadas>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar os Motivos Horas Paradas.");
            }
        }
        /// <summary>
        /// The same flow, for TBUsinas. This is the last of the full-replace downloads.
        /// </summary>
        public static async Task<bool> CarregarUsinas()
        {
            try
            {
                string URI = BASE_URL + "/agricola/usinas?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<TBUsinas>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<TBUsinas>();
                    int id = 0;
                    foreach (var Item in List)
                    {
                        Item.Id = id;
                        id++;
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar as Usinas.");
            }
        }
        /// <summary>
        /// Tops the local TBChaves pool up to 20 rows instead of replacing it. With 14 rows stored,
        /// chave=6 is sent, and each string the server returns becomes one new row. With 20 or more
        /// stored, it returns true at once without contacting the server. Existing rows are never
        /// removed here.
        /// </summary>
        public static async Task<bool> CarregarChaves()
        {
            try
            {
                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);
                // Counts every TBChaves row, with no filter.
                int existingKeys = realm.All<TBChaves>().Count();
                if (existingKeys >= 20)
                {
                    // This early exit skips both the request and GC.Collect.
                    return true;
                }
                int remainingKeysNeeded = 20 - existingKeys;

                // The number of keys requested travels in the chave parameter. The length of the
                // reply is not checked, so the pool can end above or below 20, depending on what
                // the server sends.
                string URI = string.Format("{0}/agricola/horasmaq?token={1}&chave={2}", BASE_URL, Settings.Token, remainingKeysNeeded);
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                // Expects a JSON array of plain strings, such as ["A1","B2"]. Each string becomes
                // the Chave of one new row.
                var List = JsonConvert.DeserializeObject<IList<string>>(responseContent);

                // Additions only, in one transaction: if it fails partway, none of the new keys
                // are kept.
                using (var trans = realm.BeginWrite())
                {
                    foreach (var Item in List)
                    {
                        // No Id is assigned here, unlike in the table downloads.
                        realm.Add(new TBChaves
                        {
                            Chave = Item
                        });
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar as chaves.");
            }
        }
        /// <summary>
        /// The same top-up to 20 rows as CarregarChaves, for TBChavesEntradaCana.
        /// CarregarEntradasCana calls this same path without chave and expects full records back.
        /// </summary>
        public static async Task<bool> CarregarChavesEntradaCana()
        {
            try
            {
                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);
                int existingKeys = realm.All<TBChavesEntradaCana>().Count();
                if (existingKeys >= 20)
                {
                    return true;
                }
                int remainingKeysNeeded = 20 - existingKeys;

                string URI = string.Format("{0}/agricola/entrada-cana?token={1}&chave={2}", BASE_URL, Settings.Token, remainingKeysNeeded);
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                var List = JsonConvert.DeserializeObject<IList<string>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    foreach (var Item in List)
                    {
                        realm.Add(new TBChavesEntradaCana
                        {
                            Chave = Item
                        });
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                // Both key methods use the same error text, so the message does not tell which
                // pool failed.
                throw new Exception("Não foi possível carregar as chaves.");
            }
        }
        /// <summary>
        /// Downloaded deliveries replace the local ones already sent; those not yet sent stay.
        /// Every row that comes in is marked "sent.png".
        /// </summary>
        public static async Task<bool> CarregarEntradasCana()
        {
            try
            {
                // EnviarEntradaCana posts to this same path without a token in the URL.
                string URI = BASE_URL + "/agricola/entrada-cana?token=" + Settings.Token;
                HttpClient cliente = new HttpClient() { BaseAddress = new Uri(URI) };
                cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var realm = await Realm.GetInstanceAsync(Settings.RealmConfig);

                HttpResponseMessage response = await cliente.GetAsync(URI);
                var responseContent = await response.Content.ReadAsStringAsync();
                // Expects an array of TBEntradaCana records. Unlike the other downloads, no Id is
                // assigned before the rows are added.
                var List = JsonConvert.DeserializeObject<IList<TBEntradaCana>>(responseContent);

                using (var trans = realm.BeginWrite())
                {
                    // ToList takes a snapshot of the matching rows before removal, so deleting
                    // does not change the live query being iterated. Rows still "saved.png" or
                    // "error.png" are not removed, so pending uploads survive the download.
                    foreach (var enviada in realm.All<TBEntradaCana>().Where(x => x.StatusImage == "sent.png").ToList())
                        realm.Remove(enviada);
                    foreach (var Item in List)
                    {
                        Item.StatusImage = "sent.png";
                        realm.Add(Item);
                    }
                    trans.Commit();
                }
                GC.Collect();
                return true;
            }
            catch
            {
                GC.Collect();
                throw new Exception("Não foi possível carregar as Entradas de Cana.");
            }
        }

        /// <summary>
        /// Uploads every TBTratosCulturais row whose StatusImage is "saved.png", one POST per row,
        /// and returns how many rows were marked "error.png". Unlike the other Enviar methods, an
        /// exception on one row ends the whole run. Rows already handled keep their new status,
        /// later rows stay "saved.png", and the caller gets the generic message instead of a count.
        /// </summary>
        public static async Task<int> EnviarTratos()
        {
            int erros = 0;
            try
            {
                // Opened synchronously, unlike in the download methods. Each realm.Write below is
                // its own transaction, so statuses are saved row by row as replies arrive.
                var realm = Realm.GetInstance(Settings.RealmConfig);

                // Only this upload puts the token in the query string. The horas uploads send
                // none, and EnviarEntradaCana puts it in the body.
                string uri = BASE_URL + "/agricola/tratos?token=" + Settings.Token;
                HttpClient client = new HttpClient() { BaseAddress = new Uri(uri) };
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // Built once and reused for every row; the settings match those in Login.
                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = new LowercaseContractResolver()
                };

                // ToList freezes the set of pending rows. Without it, rows set to "sent.png" or
                // "error.png" in the loop would drop out of the live query while it is being
                // walked. Rows saved during the upload wait for the next call.
                List<TBTratosCulturais> lista = realm.All<TBTratosCulturais>().Where(x => x.StatusImage == "saved.png").ToList();
                foreach (var trato in lista)
                {
                    try
                    {

                        // Serialization works on the TBTratosCulturaisJson built from the row, not
                        // on the Realm object, so the request body has the shape of that type.
                        TBTratosCulturaisJson Item = new TBTratosCulturaisJson(trato);
                        var serializedResult = JsonConvert.SerializeObject(Item, Formatting.None, serializerSettings);
                        var postContent = new StringContent(serializedResult, System.Text.Encoding.UTF8, "application/json");

                        // Failures in the request itself, such as an HttpRequestException or a
                        // timeout, land in the catch that belongs to this row.
                        HttpResponseMessage response = await client.PostAsync(uri, postContent);
                        string responseMSG = await response.Content.ReadAsStringAsync();
                        // Replaced by the parse result when parsing succeeds. It is used as
                        // created only when parsing throws.
                        Dictionary<string, string> deserializedResponse = new Dictionary<string, string>();
                        try
                        {
                            // For a JSON object reply, each value arrives as a string. If a reply
                            // lacks the "mensagem" key, the lookup below throws, and the catch for
                            // this row takes over.
                            deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseMSG);
                        }
                        catch
                        {
                            // Setting "mensagem" to "" sends a non-JSON 2xx reply to the error
                            // branch instead of letting the lookup fail.
                            deserializedResponse["detail"] = responseMSG;
                            deserializedResponse["mensagem"] = "";
                        }
                        // After this line, both error branches can read "detail", which holds the
                        // raw reply when the server sent none.
                        if (!deserializedResponse.ContainsKey("detail"))
                            deserializedResponse["detail"] = responseMSG;

                        if (response.IsSuccessStatusCode)
                        {
                            // The comparison is exact and case-sensitive. Any other text, even in
                            // a 2xx reply, counts as a failed insert.
                            if (deserializedResponse["mensagem"] == "Dados inseridos com sucesso!")
                            {
                                // The status change commits at once, so a later failure in the
                                // same run does not undo it.
                                realm.Write(() =>
                                {
                                    trato.StatusImage = "sent.png";
                                });
                            }
                            else
                            {
                                realm.Write(() =>
                                {
                                    trato.StatusImage = "error.png";
                                    // The server detail is trimmed to the text between "ERROR: "
                                    // and ")" when Strings.GetBetween returns a value. Otherwise
                                    // the full detail is kept. A JSON reply without "detail"
                                    // keeps the whole reply.
                                    trato.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                                });
                                // The count grows only for rows explicitly marked "error.png".
                                erros++;
                            }
                        }
                        else
                        {
                            // A non-2xx reply gets the same handling as a 2xx reply that reports a
                            // rejected insert.
                            realm.Write(() =>
                            {
                                trato.StatusImage = "error.png";
                                trato.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                            });
                            erros++;
                        }
                    }
                    catch (Exception e)
                    {
                        // Passes on only the message. The outer catch then replaces even that with
                        // its fixed text, so callers never see the cause for the row.
                        GC.Collect();
                        throw new Exception(e.Message);
                    }
                }
            }
            catch
            {
                GC.Collect();
                // The row being processed when this happens stays "saved.png" and is retried on
                // the next call.
                throw new Exception("Ocorreu um erro ao tentar enviar os Tratos Culturais. Tente novamente mais tarde.");
            }
            GC.Collect();
            // Zero means every pending row was accepted, or that no row was pending.
            return erros;
        }

        /// <summary>
        /// Same upload flow as EnviarTratos, with two differences. No token is added to the URL. A
        /// failure on one record counts as an error, and the loop moves on to the next record.
        /// </summary>
        public static async Task<int> EnviarHorasMaquina()
        {
            // For example, five pending rows with one 2xx reply carrying a different mensagem and
            // one network exception give erros = 2. Three rows become "sent.png", one becomes
            // "error.png", and the row that threw stays "saved.png".
            int erros = 0;
            try
            {
                var realm = Realm.GetInstance(Settings.RealmConfig);

                string uri = BASE_URL + "/agricola/horasmaq";
                HttpClient client = new HttpClient() { BaseAddress = new Uri(uri) };
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = new LowercaseContractResolver()
                };

                // The same snapshot of "saved.png" rows as in EnviarTratos.
                List<TBHorasMaquina> lista = realm.All<TBHorasMaquina>().Where(x => x.StatusImage == "saved.png").ToList();
                foreach (var horasMaq in lista)
                {
                    try
                    {
                        // The request body has the shape of TBHorasMaquinaJson, built from the
                        // Realm row.
                        TBHorasMaquinaJson Item = new TBHorasMaquinaJson(horasMaq);
                        var serializedResult = JsonConvert.SerializeObject(Item, Formatting.None, serializerSettings);
                        var postContent = new StringContent(serializedResult, System.Text.Encoding.UTF8, "application/json");

                        HttpResponseMessage response = await client.PostAsync(uri, postContent);
                        string responseMSG = await response.Content.ReadAsStringAsync();
                        Dictionary<string, string> deserializedResponse = new Dictionary<string, string>();
                        try
                        {
                            deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseMSG);
                        }
                        catch
                        {
                            deserializedResponse["detail"] = responseMSG;
                            deserializedResponse["mensagem"] = "";
                        }
                        if (!deserializedResponse.ContainsKey("detail"))
                            deserializedResponse["detail"] = responseMSG;
                        if (response.IsSuccessStatusCode)
                        {
                            if (deserializedResponse["mensagem"] == "Dados inseridos com sucesso!")
                            {
                                realm.Write(() =>
                                {
                                    horasMaq.StatusImage = "sent.png";
                                });
                            }
                            else
                            {
                                realm.Write(() =>
                                {
                                    horasMaq.StatusImage = "error.png";
                                    // The same trimming of the server detail as in EnviarTratos.
                                    horasMaq.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                                });
                                erros++;
                            }
                        }
                        else
                        {
                            realm.Write(() =>
                            {
                                horasMaq.StatusImage = "error.png";
                                horasMaq.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                            });
                            erros++;
                        }
                    }
                    catch
                    {
                        // The row keeps "saved.png" and gets no ErrorMessage, so the next call
                        // sends it again. This also covers a 2xx JSON reply without "mensagem".
                        erros++;
                    }
                }
            }
            catch (Exception e)
            {
                // The only console logging in this class. It records the cause before the message
                // is replaced.
                Console.WriteLine(e.Message);
                GC.Collect();
                throw new Exception("Ocorreu um erro ao tentar enviar Horas Maquina. Tente novamente mais tarde.");
            }
            GC.Collect();
            return erros;
        }

        /// <summary>
        /// The same flow for each row as EnviarHorasMaquina, for TBFinalizarHorasMaquina rows,
        /// posted to "horasmaqf" without a token. A row that throws is counted and left
        /// "saved.png".
        /// </summary>
        public static async Task<int> EnviarHorasMaquinaFinalizadas()
        {
            int erros = 0;
            try
            {
                var realm = Realm.GetInstance(Settings.RealmConfig);

                string uri = BASE_URL + "/agricola/horasmaqf";
                HttpClient client = new HttpClient() { BaseAddress = new Uri(uri) };
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = new LowercaseContractResolver()
                };

                // Only rows still "saved.png" are sent; rows already "error.png" are not retried
                // here.
                List<TBFinalizarHorasMaquina> lista = realm.All<TBFinalizarHorasMaquina>().Where(x => x.StatusImage == "saved.png").ToList();
                foreach (TBFinalizarHorasMaquina horasMaqf in lista)
                {
                    try
                    {
                        // The body shape comes from TBFinalizarHorasMaquinaJson.
                        TBFinalizarHorasMaquinaJson Item = new TBFinalizarHorasMaquinaJson(horasMaqf);
                        var serializedResult = JsonConvert.SerializeObject(Item, Formatting.None, serializerSettings);
                        var postContent = new StringContent(serializedResult, System.Text.Encoding.UTF8, "application/json");

                        HttpResponseMessage response = await client.PostAsync(uri, postContent);
                        string responseMSG = await response.Content.ReadAsStringAsync();
                        Dictionary<string, string> deserializedResponse = new Dictionary<string, string>();
                        try
                        {
                            deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseMSG);
                        }
                        catch
                        {
                            deserializedResponse["detail"] = responseMSG;
                            deserializedResponse["mensagem"] = "";
                        }
                        if (!deserializedResponse.ContainsKey("detail"))
                            deserializedResponse["detail"] = responseMSG;
                        if (response.IsSuccessStatusCode)
                        {
                            if (deserializedResponse["mensagem"] == "Dados inseridos com sucesso!")
                            {
                                realm.Write(() =>
                                {
                                    horasMaqf.StatusImage = "sent.png";
                                });
                            }
                            else
                            {
                                realm.Write(() =>
                                {
                                    horasMaqf.StatusImage = "error.png";
                                    // The same trimming as in EnviarTratos: the text between
                                    // "ERROR: " and ")" when found, otherwise the full detail.
                                    horasMaqf.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                                });
                                erros++;
                            }
                        }
                        else
                        {
                            realm.Write(() =>
                            {
                                horasMaqf.StatusImage = "error.png";
                                horasMaqf.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                            });
                            erros++;
                        }
                    }
                    catch
                    {
                        // Counted as an error, while the row stays pending for the next run.
                        erros++;
                    }
                }
            }
            catch (Exception)
            {
                // Every row's exceptions are caught inside the loop, so failures here come from
                // steps before it, such as opening the Realm, building the client or running the
                // query.
                GC.Collect();
                throw new Exception("Ocorreu um erro ao tentar enviar Finalizar Horas Maquina. Tente novamente mais tarde.");
            }
            GC.Collect();
            return erros;
        }
        /// <summary>
        /// The same flow for each row, for TBHorasParadas, posted to "horasparadas" without a
        /// token. A row that throws is counted and left "saved.png".
        /// </summary>
        public static async Task<int> EnviarHorasParadas()
        {
            int erros = 0;
            try
            {
                var realm = Realm.GetInstance(Settings.RealmConfig);

                string uri = BASE_URL + "/agricola/horasparadas";
                HttpClient client = new HttpClient() { BaseAddress = new Uri(uri) };
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = new LowercaseContractResolver()
                };

                List<TBHorasParadas> lista = realm.All<TBHorasParadas>().Where(x => x.StatusImage == "saved.png").ToList();
                foreach (var horasParadas in lista)
                {
                    try
                    {

                        // The body shape comes from TBHorasParadasJson.
                        TBHorasParadasJson Item = new TBHorasParadasJson(horasParadas);
                        var serializedResult = JsonConvert.SerializeObject(Item, Formatting.None, serializerSettings);
                        var postContent = new StringContent(serializedResult, System.Text.Encoding.UTF8, "application/json");

                        HttpResponseMessage response = await client.PostAsync(uri, postContent);
                        string responseMSG = await response.Content.ReadAsStringAsync();
                        Dictionary<string, string> deserializedResponse = new Dictionary<string, string>();
                        try
                        {
                            deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseMSG);
                        }
                        catch
                        {
                            deserializedResponse["detail"] = responseMSG;
                            deserializedResponse["mensagem"] = "";
                        }
                        if (!deserializedResponse.ContainsKey("detail"))
                            deserializedResponse["detail"] = responseMSG;
                        if (response.IsSuccessStatusCode)
                        {
                            if (deserializedResponse["mensagem"] == "Dados inseridos com sucesso!")
                            {
                                realm.Write(() =>
                                {
                                    horasParadas.StatusImage = "sent.png";
                                });
                            }
                            else
                            {
                                realm.Write(() =>
                               {
                                   horasParadas.StatusImage = "error.png";
                                   // The same trimming as in EnviarTratos.
                                   horasParadas.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                               });
                                erros++;
                            }
                        }
                        else
                        {
                            realm.Write(() =>
                            {
                                horasParadas.StatusImage = "error.png";
                                horasParadas.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                            });
                            erros++;
                        }
                    }
                    catch
                    {
                        // The row keeps "saved.png" and is sent again on the next call.
                        erros++;
                    }
                }
            }
            catch (Exception)
            {
                GC.Collect();
                throw new Exception("Ocorreu um erro ao tentar enviar Horas Paradas. Tente novamente mais tarde.");
            }
            GC.Collect();
            return erros;
        }
        /// <summary>
        /// The same flow for each row, for TBEntradaCana, except that the token travels in the body
        /// instead of the URL. Rows marked "sent.png" here are the ones CarregarEntradasCana later
        /// deletes and replaces with the server's copies.
        /// </summary>
        public static async Task<int> EnviarEntradaCana()
        {
            int erros = 0;
            try
            {
                var realm = Realm.GetInstance(Settings.RealmConfig);
                // Read once, so every row in this run is sent with the same token, even if
                // Settings.Token changes during the loop.
                var token = Settings.Token;

                string uri = BASE_URL + "/agricola/entrada-cana";
                HttpClient client = new HttpClient() { BaseAddress = new Uri(uri) };
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = new LowercaseContractResolver()
                };

                List<TBEntradaCana> lista = realm.All<TBEntradaCana>().Where(x => x.StatusImage == "saved.png").ToList();
                foreach (var entradaCana in lista)
                {
                    try
                    {
                        TBEntradaCanaJson Item = new TBEntradaCanaJson(entradaCana);
                        // The token is set on the request object, not on the Realm row.
                        Item.Token = token;
                        var serializedResult = JsonConvert.SerializeObject(Item, Formatting.None, serializerSettings);
                        var postContent = new StringContent(serializedResult, System.Text.Encoding.UTF8, "application/json");

                        HttpResponseMessage response = await client.PostAsync(uri, postContent);
                        string responseMSG = await response.Content.ReadAsStringAsync();
                        Dictionary<string, string> deserializedResponse = new Dictionary<string, string>();
                        try
                        {
                            deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseMSG);
                        }
                        catch
                        {
                            deserializedResponse["detail"] = responseMSG;
                            deserializedResponse["mensagem"] = "";
                        }
                        if (!deserializedResponse.ContainsKey("detail"))
                            deserializedResponse["detail"] = responseMSG;
                        if (response.IsSuccessStatusCode)
                        {
                            if (deserializedResponse["mensagem"] == "Dados inseridos com sucesso!")
                            {
                                realm.Write(() =>
                                {
                                    entradaCana.StatusImage = "sent.png";
                                });
                            }
                            else
                            {
                                realm.Write(() =>
                                {
                                    entradaCana.StatusImage = "error.png";
                                    // The same trimming as in EnviarTratos.
                                    entradaCana.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                                });
                                erros++;
                            }
                        }
                        else
                        {
                            realm.Write(() =>
                            {
                                entradaCana.StatusImage = "error.png";
                                entradaCana.ErrorMessage = Strings.GetBetween(deserializedResponse["detail"], "ERROR: ", ")") ?? deserializedResponse["detail"];
                            });
                            erros++;
                        }
                    }
                    catch
                    {
                        // Counted, and the row stays "saved.png" for the next call.
                        erros++;
                    }
                }
            }
            catch (Exception)
            {
                GC.Collect();
                throw new Exception("Ocorreu um erro ao tentar enviar Entrada de Cana. Tente novamente mais tarde.");
            }
            GC.Collect();
            return erros;
        }

        /// <summary>
        /// True when the Connectivity plugin reports a network connection. It says nothing about
        /// whether BASE_URL answers. Only Login calls it here; the other methods go straight to the
        /// network and fail through their catch blocks.
        /// </summary>
        public static bool TemInternet()
        {
            return CrossConnectivity.Current.IsConnected;
        }

        /// <summary>
        /// Nested inside APIServices, so callers reach it as APIServices.QRCodeService. It shares
        /// no state with the HTTP methods.
        /// </summary>
        public static class QRCodeService
        {
            public static async Task<string> ReadQRCode()
            {
                // A new ZXing scanner for every call. Scan shows the camera scanning screen and
                // completes when a code is read or the scan ends.
                var scanner = new MobileBarcodeScanner();
                var scanResult = await scanner.Scan();
                // A null result, or a result with null Text, becomes "", so callers test for an
                // empty string rather than null.
                return scanResult?.Text ?? "";
            }
        }

    }
}
