using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using mibeTec.Services;
using Realms;
using Xamarin.Forms;
using Xunit;

namespace mibeTec.Tests
{
    /// <summary>The FieldSync API stand-in, started on a free loopback port for the whole run.</summary>
    public sealed class Server : IDisposable
    {
        private readonly Process process;
        public static readonly string Root;
        public string Url { get; }

        static Server()
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory);
            // The repository folder is taken as five levels above the build output folder, for
            // example from tests/mibeTec.Tests/bin/Debug/net10.0 up to the folder that also holds
            // stubs.
            Root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
        }

        public Server()
        {
            // Binding to port 0 lets the operating system pick a free port, which is read back and
            // released so the server process can listen on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            // The folder above the target-framework folder is the build configuration, such as
            // Debug, and the API dll is looked up under that same configuration.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var dll = Path.Combine(Root, "stubs", "FieldSyncApi", "bin", configuration, "net10.0", "FieldSyncApi.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}") { UseShellExecute = false });
            var clock = Stopwatch.StartNew();
            // Polls the port every 100 ms until the server accepts a connection; after 60 seconds
            // the exception filter no longer matches, so the SocketException escapes and the
            // fixture fails.
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) when (clock.Elapsed.TotalSeconds < 60) { Thread.Sleep(100); }
            }
            // The variable is set only once the server accepts connections.
            Environment.SetEnvironmentVariable("FIELDSYNC_API_URL", Url);
        }

        /// <summary>
        /// Kill(true) ends the whole process tree started through dotnet.
        /// </summary>
        public void Dispose() => process.Kill(true);
    }

    /// <summary>
    /// One Server instance serves every test class in this collection, and the tests run one after
    /// another, never side by side.
    /// </summary>
    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<Server>
    {
    }

    /// <summary>
    /// The real App started on the phone stand-in; the helpers read its screen and tap or type as
    /// the user would.
    /// </summary>
    [Collection("app")]
    public abstract class AppTest : IDisposable
    {
        protected readonly Phone.Phone phone = new Phone.Phone();
        protected readonly Server server;

        protected AppTest(Server server)
        {
            this.server = server;
            // Clears any photo, QR code or data folder a previous test left set, so each test
            // starts with camera and scanner cancelled and an in-memory store, before the app is
            // started.
            Environment.SetEnvironmentVariable("MIBETEC_PHOTO", null);
            Environment.SetEnvironmentVariable("MIBETEC_QR", null);
            Environment.SetEnvironmentVariable("MIBETEC_DATA", null);
            phone.Start();
        }

        public void Dispose()
        {
            phone.Dispose();
            // The phone is disposed before the check, so anything it records while shutting down
            // is also counted.
            Assert.Empty(phone.Crashes);
        }

        protected string Screen => phone.Print();
        protected Page Top => phone.Top;
        protected static Realm Store => Realm.GetInstance(Settings.RealmConfig);
        protected string LastAlert => phone.Shown.LastOrDefault();

        /// <summary>
        /// The numbers given to Phone.Input count only these elements, starting from 1.
        /// </summary>
        private static bool Numbered(Phone.Phone.Item item) => item.Tap != null || item.Type != null;

        private int Find(Func<string, bool> match)
        {
            var numbered = phone.Screen().Where(Numbered).ToList();
            // FindIndex gives -1 when nothing matches, so the result is 0 for no match and
            // otherwise the element's 1-based number.
            return numbered.FindIndex(i => match(i.Text.Trim())) + 1;
        }

        /// <summary>Taps the element whose text is this, or else the first that contains it.</summary>
        protected void Tap(string text)
        {
            // An exact match wins over a substring match. For example, a label "SAIR" is not
            // confused with a longer element that merely contains it.
            var n = Find(t => t == text);
            if (n == 0)
                n = Find(t => t.Contains(text));
            Assert.True(n > 0, $"'{text}' is not on the screen:\n{Screen}");
            Assert.True(phone.Input(n.ToString()));
        }

        /// <summary>The number of the first element after the nth line that reads caption.</summary>
        private int After(string caption, int nth)
        {
            // Because seen++ == nth compares before counting, nth 0 stops at the first matching
            // caption and nth 1 at the second. The next numbered element after it is returned: a
            // caption followed by numbered items 4 and 5 gives 4.
            int n = 0, seen = 0;
            bool found = false;
            foreach (var item in phone.Screen())
            {
                if (Numbered(item))
                {
                    n++;
                    if (found)
                        return n;
                }
                else if (item.Text.Trim() == caption && seen++ == nth)
                    found = true;
            }
            // Assert.Fail throws; the return only satisfies the compiler.
            Assert.Fail($"Nothing follows '{caption}':\n{Screen}");
            return 0;
        }

        protected void Type(string caption, string text, int nth = 0) => Assert.True(phone.Input(After(caption, nth) + " " + text));

        protected void TapAfter(string caption, int nth = 0) => Assert.True(phone.Input(After(caption, nth).ToString()));

        protected void Do(Action action) => phone.Do(action);

        protected void Add(RealmObject record) => Do(() => Store.Write(() => Store.Add(record)));

        protected void Login(string usuario = "123456", string senha = "cana2026")
        {
            Type("Usuário", usuario);
            // An empty password leaves that field untouched.
            if (senha != "")
                Type("Senha", senha);
            Tap("(ENTRAR)");
        }

        protected void Save()
        {
            Tap("[Salvar]");
            Tap("(Confirmar)");
            // The save must end in exactly this alert, which "ok" then dismisses.
            Assert.Equal("Sucesso: Dados salvos com Sucesso!", LastAlert);
            Tap("ok");
        }

        protected void RegisterTrato()
        {
            Tap("REGISTRAR TRATOS CULTURAIS");
            TapAfter("Fundo Agrícola");
            Tap("Fundo Santa Rita");
            Type("Talhão", "1");
            Type("Evento", "1");
            Type("Área Aplicada (ha)", "1234");
            Type("C.Custo Estoque", "1");
            Type("Produto do Estoque", "1");
            Type("Quantidade", "500");
            Save();
        }

        /// <summary>From the machine-hours menu: starts a session with the frota picked from the list.</summary>
        protected void StartHoras()
        {
            Tap("INICIAR HORAS MÁQUINA");
            Type("Operador", "1");
            TapAfter("Frota");
            Tap("Colhedora Ágil 100");
            Type("Operação", "1");
            TapAfter("Fundo Agrícola");
            Tap("Fundo Santa Rita");
            Type("Horímetro Inicial (H)", "1234");
            Save();
        }

        protected void RegisterStop()
        {
            Tap("REGISTRAR HORAS PARADAS");
            Type("Motivo", "1");
            Type("Hora Final", "0930");
            Save();
        }

        protected void FinalizeHoras()
        {
            Tap("FINALIZAR HORAS MÁQUINA");
            Type("Horímetro Final (H)", "1500");
            Save();
        }

        /// <summary>From the menu: a whole machine-hours session with one stop, finalized, back at the menu.</summary>
        protected void HorasSession()
        {
            Tap("REGISTRAR HORAS MÁQUINA");
            StartHoras();
            RegisterStop();
            FinalizeHoras();
            // "up" leaves the machine-hours menu for the main menu.
            Assert.True(phone.Input("up"));
        }

        /// <summary>Fills a cane delivery up to its photo (or up to its frotas), without saving.</summary>
        protected void FillCane(string quantidade = "3000", bool frotas = true)
        {
            Tap("PRODUÇÃO  DIÁRIA");
            TapAfter("Fundo Agrícola");
            Tap("Fundo Santa Rita");
            Type("Talhão", "1");
            TapAfter("Usina");
            Tap("Usina Central");
            Type("Quantidade (Ton.)", quantidade);
            // With frotas false the flow stops before the three frota pickers and the KM field.
            if (!frotas)
                return;
            // The three pickers share the caption Frota and are told apart by nth.
            TapAfter("Frota", 0);
            Tap("Colhedora Ágil 100");
            TapAfter("Frota", 1);
            Tap("Trator Transbordo 200");
            TapAfter("Frota", 2);
            Tap("Caminhão Canavieiro 300");
            Type("KM Percorrido", "1200");
        }

        protected void Sync() => Tap("ENVIAR/RECEBER");

        /// <summary>The three lines of a sync report card.</summary>
        protected string Card(string title)
        {
            var lines = phone.Screen().Select(i => i.Text.Trim()).ToList();
            // If the title is absent, IndexOf gives -1 and the first three lines of the screen are
            // returned instead.
            var at = lines.IndexOf(title);
            return string.Join(" / ", lines.Skip(at + 1).Take(3));
        }
    }
}
