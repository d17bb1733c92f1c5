/*
 * Drives the app through the AppTest harness to check the rules the jobs depend on: login
 * refusals, download failures, how records become JSON, the order in which each form validates,
 * machine-hours session limits, input formatting and filtering, logout and one string helper. Most
 * tests call Login() and then navigate by tapping labelled controls. Each alert is read through
 * LastAlert and dismissed with Tap("ok") before the next action. phone.Input("up") is asserted
 * true to return to the previous screen. Settings (token, user, login flag) and the Store rows are
 * shared state that the tests read and change directly.
 */
using mibeTec.Models;
using mibeTec.Services;
using Xamarin.Forms;
using Xunit;

namespace mibeTec.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests : AppTest
    {
        public RuleTests(Server server) : base(server)
        {
        }

        /// <summary>
        /// Each case breaks one login rule: "12345" is one digit short of six, the empty password,
        /// "123456789012345678901" is 21 characters against a limit of 20, and a wrong password.
        /// </summary>
        [Theory]
        [InlineData("12345", "cana2026", "Erro: Usuário deve conter 6 dígitos.")]
        [InlineData("123456", "", "Erro: Campo senha não pode estar vazio.")]
        [InlineData("123456", "123456789012345678901", "Erro: Senha deve conter no máximo 20 dígitos.")]
        [InlineData("123456", "errada", "Erro: Não foi possível fazer login. Usuário ou senha inválidos.")]
        public void Login_refuses_and_stays_open(string usuario, string senha, string alert)
        {
            Login(usuario, senha);

            Assert.Equal(alert, LastAlert);
            Tap("ok");
            // After the alert is dismissed, the Login view must still be on top and FezLogin must
            // stay false, so a refused login neither navigates nor marks the session.
            Assert.IsType<Views.Login>(Top);
            Assert.False(Settings.FezLogin);
        }

        [Fact]
        public async Task A_failed_download_keeps_the_old_rows_and_keys_are_topped_up_to_20()
        {
            Login();
            var token = Settings.Token;
            // An unknown token makes the fundo download throw, and the call is run through
            // phone.OnUi.
            Settings.Token = "desconhecido";
            var error = await Assert.ThrowsAsync<Exception>(() => phone.OnUi(() => APIServices.CarregarFundosAgricolas()));
            Assert.Equal("Não foi possível carregar os fundos agrícolas.", error.Message);
            // The three TBFundoAgricola rows already stored must still be there after the failed
            // download.
            Assert.Equal(3, Store.All<TBFundoAgricola>().Count());

            // The real token is put back so the key download that follows can run.
            Settings.Token = token;
            // Keeps the keys after the first five, in store order, so the test can later check
            // that they survive untouched.
            var kept = Store.All<TBChaves>().Skip(5).Select(x => x.Chave).ToList();
            // Deletes the first five keys inside a Store.Write, which leaves 15.
            Do(() => Store.Write(() => Store.All<TBChaves>().Take(5).ToList().ForEach(x => Store.Remove(x))));
            await phone.OnUi(() => APIServices.CarregarChaves());
            var chaves = Store.All<TBChaves>().Select(x => x.Chave).ToList();
            // 15 kept keys plus 5 fetched ones give 20 distinct keys, so the top-up fills to 20
            // without repeating a key.
            Assert.Equal(20, chaves.Distinct().Count());
            // The surviving keys must come first and keep their order, so the top-up only appends.
            Assert.Equal(kept, chaves.Take(15));
        }

        [Fact]
        public void Json_shapes_send_codes_for_descriptions_and_null_for_empty_fields()
        {
            Login();
            // A fixed UTC date makes the expected "2026-03-05" string independent of the machine's
            // time zone.
            var data = new DateTimeOffset(2026, 3, 5, 10, 0, 0, TimeSpan.Zero);

            var trato = new TBTratosCulturaisJson(new TBTratosCulturais { Data = data, Hora = "08:00", FundoAgricola = "Fundo São José", Talhao = "Talhão 11", Evento = "Irrigação", CustoEstoque = "Depósito Campo", ProdutoEstoque = "Óleo Diesel" });
            // Descriptions are sent as codes ("Fundo São José" becomes "F02", "Irrigação" becomes
            // "E03"), while Talhão is sent as its text.
            Assert.Equal(("2026-03-05", "F02", "Talhão 11", "E03", "C02", "P03"), (trato.Data, trato.FundoAgricola, trato.Talhao, trato.Evento, trato.CustoEstoque, trato.ProdutoEstoque));
            Assert.Null(trato.Quantidade);
            // The token is copied from Settings into every JSON object.
            Assert.Equal(Settings.Token, trato.Token);

            var horas = new TBHorasMaquinaJson(new TBHorasMaquina { Data = data, NumeroLancamento = "1000", Operador = "Carlos Lima", Frota = "Trator Transbordo 200", Operacao = "Preparo de Solo", FundoAgricola = "Fundo Boa Vista" });
            // Operador and Operacao become codes. Frota "Trator Transbordo 200" becomes just its
            // number "200".
            Assert.Equal(("2026-03-05", "O02", "200", "OP2", "F03"), (horas.Data, horas.Operador, horas.Frota, horas.Operacao, horas.FundoAgricola));
            Assert.Null(horas.HorimetroInicial);

            var parada = new TBHorasParadasJson(new TBHorasParadas { Data = data, Hora = "09:00", HoraFinal = "09:30", NumeroParada = "002", Motivo = "Chuva", Usuario = "123456" });
            // The record's Usuario is sent as Responsavel. Observacoes was never set, so it goes
            // out as null.
            Assert.Equal(("09:00", "09:30", "M02", "123456"), (parada.Hora, parada.HoraFinal, parada.Motivo, parada.Responsavel));
            Assert.Null(parada.Observacoes);

            var cana = new TBEntradaCanaJson(new TBEntradaCana { Data = data, Fundo = "Fundo Santa Rita", Talhao = "Talhão 01", Usinadesc = "Usina Central", Frotac = "Colhedora Ágil 100", Frotar = "Frota vendida" });
            Assert.Equal(("F01", "U01", "100"), (cana.Fundo, cana.Usina, cana.Frotac));
            // Frotac yields its number "100", while the test expects Frotar to be null for the
            // value "Frota vendida".
            Assert.Null(cana.Frotar);
        }

        [Fact]
        public void Each_form_checks_the_time_first_and_stops_at_its_first_failing_check()
        {
            Login();
            Tap("REGISTRAR TRATOS CULTURAIS");
            // "24:00" is one minute past the allowed range. "23:59" then passes, and the next
            // check (the farm) fails.
            Type("Hora", "24:00");
            Tap("[Salvar]");
            Assert.Equal("Erro: Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", LastAlert);
            Tap("ok");
            Type("Hora", "23:59");
            Tap("[Salvar]");
            Assert.Equal("Erro: Necessário selecionar um Fundo Agrícola.", LastAlert);
            Tap("ok");
            // A failing check must not reach the confirmation step.
            Assert.DoesNotContain("(Confirmar)", Screen);
            Assert.True(phone.Input("up"));

            // The label contains two spaces and must match the screen exactly.
            Tap("PRODUÇÃO  DIÁRIA");
            Tap("[Salvar]");
            Assert.Equal("Erro: Necessário selecionar o Fundo Agrícola.", LastAlert);
            Tap("ok");
            Assert.True(phone.Input("up"));

            Tap("REGISTRAR HORAS MÁQUINA");
            Tap("INICIAR HORAS MÁQUINA");
            // Three digits fail the time check. The same time typed as four digits passes it, and
            // the operator check is reached next.
            Type("Hora Inicial", "930");
            Tap("[Salvar]");
            Assert.Equal("Erro: Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", LastAlert);
            Tap("ok");
            Type("Hora Inicial", "0930");
            Tap("[Salvar]");
            Assert.Equal("Erro: Necessário selecionar um Operador.", LastAlert);
            Tap("ok");
            Type("Operador", "1");
            Tap("[Salvar]");
            Assert.Equal("Erro: Necessário informar a Frota.", LastAlert);
            Tap("ok");
            Assert.True(phone.Input("up"));
            // Opens a machine-hours session, because the stop and finish forms refuse to open
            // without one.
            StartHoras();

            Tap("REGISTRAR HORAS PARADAS");
            Tap("[Salvar]");
            Assert.Equal("Erro: Necessário informar o Evento.", LastAlert);
            Tap("ok");
            // In the stop form the event is checked before the time.
            Type("Motivo", "1");
            Tap("[Salvar]");
            Assert.Equal("Erro: Hora deve ser no formato hh:mm e deve ser entre 00:00 e 23:59", LastAlert);
            Tap("ok");
            Assert.True(phone.Input("up"));

            Tap("FINALIZAR HORAS MÁQUINA");
            Tap("[Salvar]");
            Assert.Equal("Erro: Necessário informar o Horimetro Final.", LastAlert);
            Tap("ok");
        }

        /// <summary>
        /// Without a session, both the stop form and the finish form refuse to open. With one
        /// session open, a second start is refused and so is sync.
        /// </summary>
        [Fact]
        public void Only_one_machine_hours_session_is_open_and_sync_waits_for_it()
        {
            Login();
            Tap("REGISTRAR HORAS MÁQUINA");
            Tap("REGISTRAR HORAS PARADAS");
            Assert.Equal("Erro: Sem horas máquina aberto.", LastAlert);
            Tap("ok");
            Tap("FINALIZAR HORAS MÁQUINA");
            Assert.Equal("Erro: Sem horas máquina aberto.", LastAlert);
            Tap("ok");

            StartHoras();
            Tap("INICIAR HORAS MÁQUINA");
            Assert.Equal("Erro: Há um horas máquina aberto. Finalize-o antes de abrir um novo.", LastAlert);
            Tap("ok");
            Assert.True(phone.Input("up"));
            Sync();
            Assert.Equal("Erro: Há um horas máquina aberto. Finalize-o antes de sincronizar.", LastAlert);
            Tap("ok");
            // The single open record keeps the "saved.png" status, so the refused sync sent
            // nothing.
            Assert.Equal("saved.png", Store.All<TBHorasMaquina>().Single().StatusImage);
        }

        [Fact]
        public void A_new_machine_hours_session_needs_a_downloaded_key()
        {
            Login();
            // With every downloaded key removed, a new session has no entry number and saving
            // fails.
            Do(() => Store.Write(() => Store.RemoveAll<TBChaves>()));
            Tap("REGISTRAR HORAS MÁQUINA");
            Tap("INICIAR HORAS MÁQUINA");
            Tap("[Salvar]");
            Assert.Equal("Erro: Numero de lançamento Invalido!", LastAlert);
        }

        [Fact]
        public void Choosing_another_farm_drops_the_plot_picked_before()
        {
            Login();
            Tap("REGISTRAR TRATOS CULTURAIS");
            // Picking a plot under Santa Rita and then switching to São José must clear the plot,
            // so saving fails on the Talhão check.
            TapAfter("Fundo Agrícola");
            Tap("Fundo Santa Rita");
            Type("Talhão", "1");
            TapAfter("Fundo Agrícola");
            Tap("Fundo São José");
            Tap("[Salvar]");
            Assert.Equal("Erro: Necessário informar o Talhão.", LastAlert);
            Tap("ok");
            Assert.True(phone.Input("up"));

            FillCane(frotas: false);
            TapAfter("Fundo Agrícola");
            Tap("Fundo São José");
            Tap("[Salvar]");
            // The cane form's alert spells "Talhao" without the accent, and the assert compares it
            // exactly.
            Assert.Equal("Erro: Necessário informar o Talhao.", LastAlert);
        }

        [Fact]
        public void Cane_stages_may_not_exceed_the_total_and_need_a_chosen_frota()
        {
            Login();
            FillCane("3000");
            // Index 1 targets the second "Quantidade (Ton.)" field. 3001 exceeds the total of 3000
            // and is refused, while 3000 (equal to the total) reaches confirmation.
            Type("Quantidade (Ton.)", "3001", 1);
            Tap("[Salvar]");
            Assert.Equal("Erro: Quantidade de Corte deve ser menor ou igual à Quantidade da Usina.", LastAlert);
            Tap("ok");
            Type("Quantidade (Ton.)", "3000", 1);
            Tap("[Salvar]");
            Assert.Contains("(Confirmar)", Screen);
            Assert.True(phone.Input("up"));

            // With no frota chosen, saving stops at the cutting frota check.
            FillCane("5", frotas: false);
            Tap("[Salvar]");
            Assert.Equal("Erro: Necessário informar a Frota de Corte.", LastAlert);
        }

        [Fact]
        public void Numeric_entries_format_what_is_typed()
        {
            Login();
            Tap("REGISTRAR TRATOS CULTURAIS");
            // The letter is dropped and 1234 shows as 12.34 with two decimals. The 15 digits keep
            // only 12, shown as 1234567890.12.
            Type("Área Aplicada (ha)", "1a234");
            Type("Quantidade", "123456789012345");
            Assert.Contains("Clique para Digitar:       12.34", Screen);
            Assert.Contains("Clique para Digitar: 1234567890.12", Screen);
            // A single digit 5 shows as .05, and the padding is part of the expected screen text.
            Type("Área Aplicada (ha)", "5");
            Assert.Contains("Clique para Digitar:         .05", Screen);
            Assert.True(phone.Input("up"));

            Tap("PRODUÇÃO  DIÁRIA");
            Type("KM Percorrido", "12345");
            // 12345 becomes 123.45 with two decimals.
            Assert.Contains("KM Percorrido: 123.45", Screen);
            Assert.True(phone.Input("up"));

            Tap("REGISTRAR HORAS MÁQUINA");
            Tap("INICIAR HORAS MÁQUINA");
            Type("Hora Inicial", "07h45");
            Type("Horímetro Inicial (H)", "1234");
            // "07h45" keeps only its digits and gains the colon. The horímetro 1234 shows one
            // decimal, 123.4.
            Assert.Contains("00:00: 07:45", Screen);
            Assert.Contains("Clique para Selecionar:        123.4", Screen);
        }

        [Fact]
        public void Masked_entry_inserts_the_mask_and_drops_what_overflows()
        {
            // The Entry is built on the UI thread. The mask "XX:XX" turns "1230" into "12:30", and
            // "123456" keeps only the four digits the mask holds, giving "12:34".
            var entry = phone.OnUi(() => new Entry { Behaviors = { new MaskedBehavior { Mask = "XX:XX" } } });
            Do(() => entry.Text = "1230");
            Assert.Equal("12:30", entry.Text);
            Do(() => entry.Text = "123456");
            Assert.Equal("12:34", entry.Text);
        }

        [Fact]
        public void Frota_list_filters_by_kind_by_type_and_by_text_without_accents()
        {
            Login();
            Tap("PRODUÇÃO  DIÁRIA");
            // The first Frota picker lists the harvester but not the tractor. The third lists
            // truck 301 but not the harvester.
            TapAfter("Frota", 0);
            Assert.Contains("Colhedora Ágil 100", Screen);
            Assert.DoesNotContain("Trator Transbordo 200", Screen);
            Assert.True(phone.Input("back"));
            TapAfter("Frota", 2);
            Assert.Contains("Caminhão Canavieiro 301", Screen);
            Assert.DoesNotContain("Colhedora Ágil 100", Screen);
            Assert.True(phone.Input("back"));
            Assert.True(phone.Input("up"));

            Tap("REGISTRAR HORAS MÁQUINA");
            Tap("INICIAR HORAS MÁQUINA");
            TapAfter("Frota");
            // Typing "AGIL" finds "Colhedora Ágil 100", so the search ignores case and accents.
            Type("Selecionar Frota", "AGIL");
            Assert.Contains("Colhedora Ágil 100", Screen);
            Assert.DoesNotContain("Trator Transbordo 200", Screen);
            // Type "3" narrows the list further, and the text "301" then excludes truck 300.
            Type("Tipo de frota:", "3");
            Assert.DoesNotContain("Colhedora Ágil 100", Screen);
            Assert.DoesNotContain("Caminhão Canavieiro 300", Screen);
            Type("Selecionar Frota", "301");
            Assert.Contains("Caminhão Canavieiro 301", Screen);
            Assert.DoesNotContain("Caminhão Canavieiro 300", Screen);
        }

        [Fact]
        public void Logout_with_a_wrong_user_keeps_the_session()
        {
            Login();
            Tap("SAIR");
            // "654321" differs from the logged-in "123456", so the logout is refused. The Logout
            // view stays on top and the user and login flag are unchanged.
            Type("Digite seu usuário para sair", "654321");
            Tap("(SAIR)");

            // The alert text, including the spelling "Usúario", must match exactly.
            Assert.Equal("Erro!: Usúario incorreto ou vazio.", LastAlert);
            Tap("ok");
            Assert.IsType<Views.Logout>(Top);
            Assert.Equal("123456", Settings.Usuario);
            Assert.True(Settings.FezLogin);
        }

        [Theory]
        [InlineData("Registro recusado (ERROR: talhão inválido)", "talhão inválido")]
        [InlineData("sem marcador)", null)]
        [InlineData("a) ERROR: sem fim", null)]
        [InlineData(null, null)]
        public void GetBetween_takes_the_text_between_the_markers(string source, string expected)
        {
            // Cases: both markers present gives the inner text. No start marker gives null. In "a)
            // ERROR: sem fim" the only ")" comes before the start marker, so the result is null,
            // which shows the end marker is looked for after the start. A null source gives null.
            Assert.Equal(expected, Strings.GetBetween(source, "ERROR: ", ")"));
        }
    }
}
