using System.Net.Http;
using mibeTec.Models;
using mibeTec.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace mibeTec.Tests
{
    /// <summary>One short test for each job of the app, driven through its screens.</summary>
    public class JobTests : AppTest
    {
        public JobTests(Server server) : base(server)
        {
        }

        [Fact]
        public void Start_shows_login_over_the_menu_marks_cards_with_errors_and_keeps_the_data_across_restarts()
        {
            // A temporary folder becomes the app data folder and the app is started again, so this
            // test's store is the default.realm file there instead of memory.
            var pasta = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("MIBETEC_DATA", pasta);
            phone.Start();
            var navigation = (NavigationPage)Application.Current.MainPage;
            Assert.IsType<Views.Menu>(navigation.RootPage);
            Assert.IsType<Views.Login>(Top);

            // A stop marked error.png, added before login, makes the stopped-hours card show its
            // _not icon while the crop-treatment card stays plain.
            Add(new TBHorasParadas { StatusImage = "error.png" });
            Login();

            Assert.IsType<Views.Menu>(Top);
            Assert.Contains("<cons_horas_para_not>", Screen);
            Assert.Contains("<cons_trat_cult>", Screen);

            // Sleeping and starting again acts as a relaunch: the menu returns without a login,
            // and both the user name and the stored stop survive.
            Do(Application.Current.SendSleep);
            phone.Start();
            Assert.IsType<Views.Menu>(Top);
            Assert.Equal("João da Silva", Settings.Username);
            Assert.Equal("error.png", Store.All<TBHorasParadas>().Single().StatusImage);
            Directory.Delete(pasta, true);
        }

        [Fact]
        public void Login_fills_every_table_and_both_key_pools()
        {
            Login();

            Assert.IsType<Views.Menu>(Top);
            Assert.True(Settings.FezLogin);
            Assert.Equal("João da Silva", Settings.Username);
            Assert.Equal(3, Store.All<TBFundoAgricola>().Count());
            Assert.Equal(4, Store.All<TBTalhoes>().Count());
            Assert.Equal(3, Store.All<TBEventos>().Count());
            Assert.Equal(2, Store.All<TBCustoEstoque>().Count());
            Assert.Equal(3, Store.All<TBProdutosEstoque>().Count());
            Assert.Equal(new[] { "Antônio Pereira", "Carlos Lima" }, Store.All<TBOperadores>().Select(x => x.Descricao));
            Assert.Equal(4, Store.All<TBFrotas>().Count());
            Assert.Equal(3, Store.All<TiposFrota>().Count());
            Assert.Equal(2, Store.All<TBTiposOperacao>().Count());
            Assert.Equal(3, Store.All<TBMotivoHorasParadas>().Count());
            Assert.Equal(2, Store.All<TBUsinas>().Count());
            // Each key pool must hold 20 distinct keys, so a repeated key lowers the count.
            Assert.Equal(20, Store.All<TBChaves>().Select(x => x.Chave).ToList().Distinct().Count());
            Assert.Equal(20, Store.All<TBChavesEntradaCana>().Select(x => x.Chave).ToList().Distinct().Count());
        }

        [Fact]
        public void Register_crop_treatment()
        {
            Login();
            RegisterTrato();

            // Typing 1 into Talhão and Evento must end as the names Talhão 01 and Adubação, and
            // the record carries the logged-in user code.
            var trato = Assert.Single(Store.All<TBTratosCulturais>());
            Assert.Equal("saved.png", trato.StatusImage);
            Assert.Equal("Fundo Santa Rita", trato.FundoAgricola);
            Assert.Equal("Talhão 01", trato.Talhao);
            Assert.Equal("Adubação", trato.Evento);
            Assert.Equal("123456", trato.Usuario);
            Assert.IsType<Views.Menu>(Top);
        }

        [Fact]
        public void Consult_crop_treatments_alters_deletes_and_deletes_the_sent()
        {
            Login();
            RegisterTrato();
            RegisterTrato();
            // A sent record is added directly, so the list can show its sent.png icon.
            Add(new TBTratosCulturais { FundoAgricola = "Fundo São José", StatusImage = "sent.png" });
            Tap("CONSULTAR TRATOS CULTURAIS");
            Assert.Contains("<sent.png> Fundo Agrícola: Fundo São José", Screen);

            // The first row's Alterar opens the treatment screen with that record's data; "up"
            // returns to the list without saving.
            Tap("Alterar");
            Assert.IsType<Views.TratosCulturais>(Top);
            Assert.Contains("Fundo Agrícola: Fundo Santa Rita", Screen);
            Assert.True(phone.Input("up"));

            // Deleting one of the three records leaves two, and Deletar Enviados then removes only
            // the sent one.
            Tap("Deletar");
            Tap("Sim");
            Assert.Equal(2, Store.All<TBTratosCulturais>().Count());

            Tap("[Deletar Enviados]");
            Tap("Sim");
            var left = Assert.Single(Store.All<TBTratosCulturais>());
            Assert.Equal("saved.png", left.StatusImage);
        }

        [Fact]
        public void Start_machine_hours_with_the_first_key_by_list_and_by_qr()
        {
            Login();
            var first = Store.All<TBChaves>().First().Chave;
            Tap("REGISTRAR HORAS MÁQUINA");
            Tap("INICIAR HORAS MÁQUINA");
            // The scanned code 300 fills the frota with the truck. Picking from the list
            // afterwards replaces it with the harvester, so the test covers both ways of choosing.
            Environment.SetEnvironmentVariable("MIBETEC_QR", "300");
            Tap("(<qr.png>)");
            Assert.Contains("Caminhão Canavieiro 300", Screen);
            TapAfter("Frota");
            Tap("Colhedora Ágil 100");
            Type("Operador", "2");
            Type("Operação", "1");
            TapAfter("Fundo Agrícola");
            Tap("Fundo São José");
            Type("Horímetro Inicial (H)", "1234");
            Save();

            var horas = Assert.Single(Store.All<TBHorasMaquina>());
            Assert.True(horas.Aberto);
            // The session takes the first key of the pool, and Operador 2 resolves to Carlos Lima,
            // the second operator received at login.
            Assert.Equal(first, horas.NumeroLancamento);
            Assert.Equal("Colhedora Ágil 100", horas.Frota);
            Assert.Equal("Carlos Lima", horas.Operador);
            Assert.Equal("saved.png", horas.StatusImage);

            // Two steps back reach the menu. Altering and saving the session again must neither
            // close it nor add a second record.
            Assert.True(phone.Input("up"));
            Assert.True(phone.Input("up"));
            Tap("CONSULTAR HORAS MÁQUINA");
            Tap("Alterar");
            Save();
            Assert.True(Assert.Single(Store.All<TBHorasMaquina>()).Aberto);
        }

        [Fact]
        public void Register_stopped_hours_numbered_from_the_stop_counter()
        {
            Login();
            Tap("REGISTRAR HORAS MÁQUINA");
            StartHoras();
            RegisterStop();
            RegisterStop();

            var lancamento = Store.All<TBHorasMaquina>().First().NumeroLancamento;
            var stops = Store.All<TBHorasParadas>().ToList();
            // Each stop takes the next value of the stop counter, padded to three digits, plus the
            // session's key. Motivo 1 becomes Manutenção and 0930 becomes 09:30.
            Assert.Equal(new[] { "001", "002" }, stops.Select(x => x.NumeroParada));
            Assert.All(stops, x => Assert.Equal(lancamento, x.NumeroLancamento));
            Assert.Equal("Manutenção", stops[0].Motivo);
            Assert.Equal("09:30", stops[0].HoraFinal);
        }

        [Fact]
        public void Finalize_closes_the_session_consumes_its_key_and_resets_the_counter()
        {
            Login();
            Tap("REGISTRAR HORAS MÁQUINA");
            StartHoras();
            RegisterStop();
            var lancamento = Store.All<TBHorasMaquina>().First().NumeroLancamento;
            FinalizeHoras();

            Assert.False(Store.All<TBHorasMaquina>().First().Aberto);
            var final = Assert.Single(Store.All<TBFinalizarHorasMaquina>());
            Assert.Equal(lancamento, final.NumeroLancamento);
            // The final horímetro typed as 1500 is stored as 150.0 in the field named
            // HorimetroInicial. The session's key also leaves the pool, and the stop counter
            // returns to 0.
            Assert.Equal("150.0", final.HorimetroInicial.Trim());
            Assert.DoesNotContain(Store.All<TBChaves>().ToList(), x => x.Chave == lancamento);
            Assert.Equal(0, Settings.NumeroHorasParada);
        }

        [Fact]
        public void Consult_machine_hours_deletes_with_its_finalization_and_stops()
        {
            Login();
            HorasSession();
            Tap("CONSULTAR HORAS MÁQUINA");
            Assert.Contains("<saved.png> Horímetro Inicial (H):", Screen);

            // Deleting the session also removes its finalization and its stop.
            Tap("Deletar");
            Tap("Sim");

            Assert.Empty(Store.All<TBHorasMaquina>());
            Assert.Empty(Store.All<TBFinalizarHorasMaquina>());
            Assert.Empty(Store.All<TBHorasParadas>());
        }

        [Fact]
        public void Consult_stopped_hours_alters_the_stored_stop()
        {
            Login();
            HorasSession();
            Tap("CONSULTAR HORAS PARADAS");
            Tap("Alterar");

            Assert.IsType<Views.HorasParadas>(Top);
            Assert.Contains("Manutenção", Screen);
            // Motivo 2 turns the one stored stop into Chuva instead of adding a second stop.
            Type("Motivo", "2");
            Save();
            Assert.Equal("Chuva", Assert.Single(Store.All<TBHorasParadas>()).Motivo);
        }

        [Fact]
        public void Consult_finished_machine_hours_alters_the_stored_record()
        {
            Login();
            HorasSession();
            // A second session is started with one stop and left open, so the stop counter stands
            // at 1 while the first session's finalization is altered.
            Tap("REGISTRAR HORAS MÁQUINA");
            StartHoras();
            RegisterStop();
            Assert.True(phone.Input("up"));
            Tap("HORAS MÁQUINA FINALIZADAS");
            Tap("Alterar");

            Assert.IsType<Views.FinalizarHorasMaquina>(Top);
            Assert.Contains("150.0", Screen);
            Type("Horímetro Final (H)", "1600");
            Save();
            // 1600 is stored as 160.0 in the same record, and altering a finalization leaves the
            // open session's counter at 1.
            Assert.Equal("160.0", Assert.Single(Store.All<TBFinalizarHorasMaquina>()).HorimetroInicial.Trim());
            Assert.Equal(1, Settings.NumeroHorasParada);
        }

        [Fact]
        public void Register_cane_delivery_with_a_photo_from_the_gallery()
        {
            Login();
            var numero = Store.All<TBChavesEntradaCana>().First().Chave;
            // The gallery hands back the test image kept in the stubs folder.
            Environment.SetEnvironmentVariable("MIBETEC_PHOTO", Path.Combine(Server.Root, "stubs", "Plugins", "foto.png"));
            FillCane();
            TapAfter("Foto Pesagem");
            Tap("Galeria");
            Save();

            // The new delivery is the only one marked saved.png. It takes the first key of the
            // cane pool and stores the usina by its code U01. The frotas are stored by name and
            // the photo as the Base64 of the file's bytes, and its number leaves the pool.
            var cana = Store.All<TBEntradaCana>().Single(x => x.StatusImage == "saved.png");
            Assert.Equal(numero, cana.Numero);
            Assert.Equal("Fundo Santa Rita", cana.Fundo);
            Assert.Equal("U01", cana.Usina);
            Assert.Equal("Colhedora Ágil 100", cana.Frotac);
            Assert.Equal("Trator Transbordo 200", cana.Frotar);
            Assert.Equal("Caminhão Canavieiro 300", cana.Frotat);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Server.Root, "stubs", "Plugins", "foto.png"))), cana.Foto);
            Assert.DoesNotContain(Store.All<TBChavesEntradaCana>().ToList(), x => x.Chave == numero);
        }

        [Fact]
        public void Consult_cane_deliveries_alters_one_keeping_its_stages()
        {
            Login();
            FillCane();
            // nth 1 addresses the second Quantidade (Ton.) field, so 3000 stays in the first and
            // 2000 goes into the second.
            Type("Quantidade (Ton.)", "2000", 1);
            Save();
            var numero = Store.All<TBEntradaCana>().Single(x => x.StatusImage == "saved.png").Numero;
            Tap("CONSULTAR PRODUÇÃO DIÁRIA");

            // The list row shows the delivery's number, today's date and the first quantity, 3000
            // shown as 30.00.
            var row = $"<saved.png> | Número: {numero} | Data: {DateTime.Now:dd/MM/yyyy} | Fundo: Fundo Santa Rita | Talhão: Talhão 01 | Quantidade: 30.00";
            Assert.Contains(row, Screen);
            // The saved delivery has not been sent, so Deletar Enviados leaves it in place to be
            // altered.
            Tap("[Deletar Enviados]");
            Tap("Sim");
            Tap("Alterar");
            Assert.IsType<Views.EntradaCana>(Top);
            Assert.Contains("Caminhão Canavieiro 300", Screen);
            Save();

            var cana = Store.All<TBEntradaCana>().Single(x => x.Numero == numero);
            // After altering and saving, the three quantities keep their values and the row reads
            // as before.
            Assert.Equal(("30.00", "20.00", "30.00"), (cana.Quantidade, cana.Quantidadec, cana.Quantidader));
            Assert.Contains(row, Screen);
        }

        [Fact]
        public async Task Sync_sends_every_saved_record_and_reports_the_counts()
        {
            Login();
            RegisterTrato();
            HorasSession();
            FillCane();
            Save();
            var numero = Store.All<TBEntradaCana>().Single(x => x.StatusImage == "saved.png").Numero;
            // An operator the server does not know is added; after sync only the server's two
            // operators remain, so receiving replaces the table.
            Add(new TBOperadores { Id = 99, Codigo = "O99", Descricao = "Operador antigo" });

            Sync();

            Assert.IsType<Views.RelatorioSinconizacao>(Top);
            // Each card must report one sent, none failed, one in total.
            foreach (var card in new[] { "TRATOS CULTURAIS", "HORAS MÁQUINA", "HORAS PARADAS", "HORAS MÁQUINA FINALIZADAS", "PRODUÇÃO DIÁRIA" })
                Assert.Equal(card + ": ENVIADOS COM SUCESSO: 1 / FALHA NO ENVIO: 0 / TOTAL: 1", card + ": " + Card(card));
            Assert.Equal("sent.png", Store.All<TBTratosCulturais>().Single().StatusImage);
            Assert.Equal("sent.png", Store.All<TBHorasMaquina>().Single().StatusImage);
            Assert.Equal("sent.png", Store.All<TBHorasParadas>().Single().StatusImage);
            Assert.Equal("sent.png", Store.All<TBFinalizarHorasMaquina>().Single().StatusImage);
            Assert.Equal(new[] { "Antônio Pereira", "Carlos Lima" }, Store.All<TBOperadores>().Select(x => x.Descricao));
            Assert.Equal("sent.png", Store.All<TBEntradaCana>().Single(x => x.Numero == numero).StatusImage);
            // The server's own list of received deliveries, read with the session token, must
            // include this delivery with its truck.
            var recebidas = JArray.Parse(await new HttpClient().GetStringAsync($"{server.Url}/agricola/entrada-cana?token={Settings.Token}"));
            Assert.Contains(recebidas, e => (string)e["numero"] == numero && (string)e["frotat"] == "Caminhão Canavieiro 300");
        }

        [Fact]
        public void Sync_marks_a_refused_record_with_its_reason_and_does_not_resend_it()
        {
            Login();
            RegisterTrato();
            // A treatment with Evento Poda is added as saved. The server refuses it, with the
            // reason kept in ErrorMessage, while the registered treatment is accepted.
            Add(new TBTratosCulturais { Hora = "08:00", FundoAgricola = "Fundo Santa Rita", Talhao = "Talhão 01", Evento = "Poda", CustoEstoque = "Depósito Campo", ProdutoEstoque = "Ureia", Quantidade = "5", StatusImage = "saved.png" });

            Sync();

            Assert.Equal("ENVIADOS COM SUCESSO: 1 / FALHA NO ENVIO: 1 / TOTAL: 2", Card("TRATOS CULTURAIS"));
            var refused = Store.All<TBTratosCulturais>().Single(x => x.StatusImage == "error.png");
            Assert.Equal("campo evento obrigatório", refused.ErrorMessage);

            // Back at the menu, the treatment card shows its _not icon, and a second sync first
            // warns that records in error exist.
            Assert.True(phone.Input("up"));
            Assert.Contains("<cons_trat_cult_not>", Screen);
            Sync();
            Assert.Equal("Aviso!: Existem movimentos com erro deseja prosseguir ?", LastAlert);
            Tap("Sim");
            // After confirming, nothing is sent: the refused record is not resent and keeps
            // error.png.
            Assert.Equal("ENVIADOS COM SUCESSO: 0 / FALHA NO ENVIO: 0 / TOTAL: 0", Card("TRATOS CULTURAIS"));
            Assert.Equal("error.png", refused.StatusImage);
        }

        [Fact]
        public void About_opens_as_a_popup()
        {
            Login();
            Tap("SOBRE");

            Assert.IsType<Views.Sobre>(Top);
            Assert.Contains(Top, Application.Current.MainPage.Navigation.ModalStack);
            Assert.Contains("mibeTec", Screen);
        }

        [Fact]
        public void Logout_clears_the_credentials_and_a_new_login_keeps_the_unsent_records()
        {
            Login();
            Add(new TBEntradaCana { Numero = "5999", StatusImage = "saved.png" });
            Tap("SAIR");
            // Logging out asks for the user code again before SAIR.
            Type("Digite seu usuário para sair", "123456");
            Tap("(SAIR)");

            Assert.IsType<Views.Login>(Top);
            Assert.Equal("", Settings.Usuario);
            Assert.Equal("", Settings.Token);
            Assert.False(Settings.FezLogin);

            Login();
            // The unsent delivery added before logout is still in the store, still saved.png,
            // after the new login.
            Assert.Equal("saved.png", Store.All<TBEntradaCana>().Single(x => x.Numero == "5999").StatusImage);
        }
    }
}
