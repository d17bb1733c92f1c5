// Stand-in for the farm's FieldSync API, which cannot be had here. It logs users in, serves the
// reference tables of data.json, hands out launch keys and delivery numbers, and keeps the records
// the app sends, refusing those that break the API's rules. Its state (tokens, the keys and numbers
// issued, the next ones, the records received) is kept in memory, and with FIELDSYNC_DATA set also
// in the file fieldsync.json of that folder, read at the start and written at each change.
// Start: dotnet run --project stubs/FieldSyncApi --urls http://127.0.0.1:5080
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
var tabelas = data["tabelas"].AsObject();
var tokens = new Dictionary<string, JsonNode>();
var emitidos = new Dictionary<string, HashSet<string>> { ["horasmaq"] = new(), ["entrada-cana"] = new() };
var proximo = new Dictionary<string, int> { ["horasmaq"] = 1000, ["entrada-cana"] = 5000 };
var recebidos = new Dictionary<string, List<Dictionary<string, string>>>();
var trava = new object();
var arquivo = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FIELDSYNC_DATA")) ? null
    : Path.Combine(Environment.GetEnvironmentVariable("FIELDSYNC_DATA"), "fieldsync.json");
if (arquivo != null && File.Exists(arquivo))
{
    var salvo = JsonNode.Parse(File.ReadAllText(arquivo));
    tokens = salvo["tokens"].Deserialize<Dictionary<string, JsonNode>>();
    emitidos = salvo["emitidos"].Deserialize<Dictionary<string, HashSet<string>>>();
    proximo = salvo["proximo"].Deserialize<Dictionary<string, int>>();
    recebidos = salvo["recebidos"].Deserialize<Dictionary<string, List<Dictionary<string, string>>>>();
}
void Salvar()
{
    if (arquivo != null)
        File.WriteAllText(arquivo, JsonSerializer.Serialize(new { tokens, emitidos, proximo, recebidos }));
}

IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");
IResult Detalhe(int status, string detail) => Results.Json(new { detail }, statusCode: status);
IResult Recusa(string motivo) => Detalhe(400, $"Registro recusado (ERROR: {motivo})");
bool Valido(string token) => token != null && tokens.ContainsKey(token);
bool Existe(string tabela, string campo, string valor) => tabelas[tabela].AsArray().Any(r => (string)r[campo] == valor);
string Codigo(string tabela, string valor, string nome, string campo = "codigo") =>
    Existe(tabela, campo, valor) ? null : $"{nome} {valor} não cadastrado";
string Descricao(string tabela, string codigo) =>
    (string)tabelas[tabela].AsArray().FirstOrDefault(r => (string)r["codigo"] == codigo)?["descricao"];
List<Dictionary<string, string>> Recebidos(string tipo)
{
    if (!recebidos.TryGetValue(tipo, out var lista))
        recebidos[tipo] = lista = new List<Dictionary<string, string>>();
    return lista;
}
bool Recebido(string tipo, Func<Dictionary<string, string>, bool> igual) => Recebidos(tipo).Any(igual);

app.MapPost("/login", async (HttpRequest request) =>
{
    var corpo = await Corpo(request);
    var usuario = data["usuarios"].AsArray()
        .FirstOrDefault(u => (string)u["usuario"] == corpo.GetValueOrDefault("usuario") && (string)u["senha"] == corpo.GetValueOrDefault("senha"));
    if (usuario == null)
        return Detalhe(401, "Usuário ou senha inválidos.");
    var token = Guid.NewGuid().ToString("N");
    lock (trava)
    {
        tokens[token] = usuario;
        Salvar();
    }
    return Results.Json(new { token, username = (string)usuario["username"] });
});

foreach (var tabela in tabelas)
    app.MapGet(tabela.Key, (string token) => Valido(token) ? Json(tabela.Value) : Detalhe(401, "Token inválido."));

IResult Chaves(string tipo, string token, int chave)
{
    if (!Valido(token))
        return Detalhe(401, "Token inválido.");
    lock (trava)
    {
        var novas = Enumerable.Range(0, chave).Select(_ => (proximo[tipo]++).ToString()).ToList();
        emitidos[tipo].UnionWith(novas);
        Salvar();
        return Results.Json(novas);
    }
}

app.MapGet("/agricola/horasmaq", (string token, int chave) => Chaves("horasmaq", token, chave));

app.MapGet("/agricola/entrada-cana", (string token, int? chave) =>
{
    if (chave.HasValue)
        return Chaves("entrada-cana", token, chave.Value);
    if (!Valido(token))
        return Detalhe(401, "Token inválido.");
    lock (trava)
        return Results.Json(Recebidos("entrada-cana").Select(e => new Dictionary<string, string>
        {
            ["numero"] = e["numero"],
            ["data"] = e["data"],
            ["fundo"] = e["fundo"],
            ["fundodesc"] = Descricao("/agricola/fundos", e["fundo"]),
            ["talhao"] = e["talhao"],
            ["usina"] = e["usina"],
            ["usinadesc"] = Descricao("/agricola/usinas", e["usina"]),
            ["username"] = e.GetValueOrDefault("username"),
            ["quantidade"] = e["quantidade"],
            ["quantidadec"] = e.GetValueOrDefault("quantidadec"),
            ["quantidader"] = e.GetValueOrDefault("quantidader"),
            ["quantidadet"] = e.GetValueOrDefault("quantidadet"),
            ["frotac"] = Descricao("/agricola/frotas", e.GetValueOrDefault("frotac")),
            ["frotar"] = Descricao("/agricola/frotas", e.GetValueOrDefault("frotar")),
            ["frotat"] = Descricao("/agricola/frotas", e.GetValueOrDefault("frotat")),
            ["km"] = e["km"],
            ["foto"] = e.GetValueOrDefault("foto")?.Replace("data:image/jpg;base64,", ""),
        }).ToList());
});

async Task<IResult> Receber(HttpRequest request, string tipo, string[] obrigatorios, Func<Dictionary<string, string>, string> regra)
{
    var corpo = await Corpo(request);
    var token = request.Query["token"].FirstOrDefault() ?? corpo.GetValueOrDefault("token");
    lock (trava)
    {
        if (!Valido(token))
            return Recusa("token inválido");
        var vazio = obrigatorios.FirstOrDefault(c => string.IsNullOrWhiteSpace(corpo.GetValueOrDefault(c)));
        var motivo = vazio != null ? $"campo {vazio} obrigatório" : regra(corpo);
        if (motivo != null)
            return Recusa(motivo);
        Recebidos(tipo).Add(corpo);
        Salvar();
    }
    return Results.Json(new { mensagem = "Dados inseridos com sucesso!" });
}

app.MapPost("/agricola/tratos", (HttpRequest request) => Receber(request, "tratos",
    new[] { "data", "hora", "fundo", "talhao", "evento", "estoque", "produto", "quantidade" },
    r => Codigo("/agricola/fundos", r["fundo"], "fundo")
        ?? Codigo("/agricola/talhoes", r["talhao"], "talhão", "talhao")
        ?? Codigo("/agricola/eventos", r["evento"], "evento")
        ?? Codigo("/agricola/estoques", r["estoque"], "estoque")
        ?? Codigo("/agricola/produtos-estoque", r["produto"], "produto")));

app.MapPost("/agricola/horasmaq", (HttpRequest request) => Receber(request, "horasmaq",
    new[] { "data", "horaini", "lancamento", "operador", "frota", "operacao", "fundo", "horimetroini" },
    r => !emitidos["horasmaq"].Contains(r["lancamento"]) ? $"lançamento {r["lancamento"]} não emitido"
        : Recebido("horasmaq", x => x["lancamento"] == r["lancamento"]) ? $"lançamento {r["lancamento"]} já recebido"
        : Codigo("/agricola/operadores", r["operador"], "operador")
        ?? Codigo("/agricola/frotas", r["frota"], "frota")
        ?? Codigo("/agricola/tipos-operacao", r["operacao"], "operação")
        ?? Codigo("/agricola/fundos", r["fundo"], "fundo")));

app.MapPost("/agricola/horasmaqf", (HttpRequest request) => Receber(request, "horasmaqf",
    new[] { "data", "horafim", "lancamento", "horimetrofim" },
    r => !Recebido("horasmaq", x => x["lancamento"] == r["lancamento"]) ? $"horas máquina do lançamento {r["lancamento"]} não recebidas"
        : Recebido("horasmaqf", x => x["lancamento"] == r["lancamento"]) ? $"lançamento {r["lancamento"]} já finalizado"
        : null));

app.MapPost("/agricola/horasparadas", (HttpRequest request) => Receber(request, "horasparadas",
    new[] { "data", "horaini", "lancamento", "parada", "motivo" },
    r => !Recebido("horasmaq", x => x["lancamento"] == r["lancamento"]) ? $"horas máquina do lançamento {r["lancamento"]} não recebidas"
        : Recebido("horasparadas", x => x["lancamento"] == r["lancamento"] && x["parada"] == r["parada"]) ? $"parada {r["parada"]} do lançamento {r["lancamento"]} já recebida"
        : Codigo("/agricola/motivo-hpa", r["motivo"], "motivo")));

app.MapPost("/agricola/entrada-cana", (HttpRequest request) => Receber(request, "entrada-cana",
    new[] { "numero", "data", "fundo", "talhao", "usina", "quantidade", "km" },
    r => !emitidos["entrada-cana"].Contains(r["numero"]) ? $"número {r["numero"]} não emitido"
        : Recebido("entrada-cana", x => x["numero"] == r["numero"]) ? $"número {r["numero"]} já recebido"
        : Codigo("/agricola/fundos", r["fundo"], "fundo")
        ?? Codigo("/agricola/talhoes", r["talhao"], "talhão", "talhao")
        ?? Codigo("/agricola/usinas", r["usina"], "usina")
        ?? new[] { "frotac", "frotar", "frotat" }.Where(c => !string.IsNullOrEmpty(r.GetValueOrDefault(c)))
            .Select(c => Codigo("/agricola/frotas", r[c], "frota")).FirstOrDefault(m => m != null)));

app.Run();

static async Task<Dictionary<string, string>> Corpo(HttpRequest request)
{
    var corpo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    if (await JsonNode.ParseAsync(request.Body) is JsonObject objeto)
        foreach (var campo in objeto)
            corpo[campo.Key] = campo.Value?.ToString();
    return corpo;
}
