/*
 * Shows a read-only report of a send run. The caller passes a failure count and a total for each
 * of five record kinds, and the constructor writes failed, total and succeeded labels for each
 * kind. Nothing changes after construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RelatorioSinconizacao : ContentPage
    {
        /// <summary>
        /// These fields are set once in the constructor and are read only there to build the label
        /// texts.
        /// </summary>
        private int erroTratos;
        private int erroHorasMaq;
        private int erroHorasMaqf;
        private int erroHorasParadas;
        private int ErroEntradaCana;
        public int totalTratos;
        public int totalHorasMaq;
        public int totalHorasMaqF;
        public int totalHorasParadas;
        public int totalEntradasCana;

        /// <summary>
        /// The totals do not follow the order of the failure counts: totalHorasMaq comes before
        /// totalTratos, so callers must pass arguments in exactly this order.
        /// </summary>
        public RelatorioSinconizacao(int erroTratos, int erroHorasMaq, int erroHorasMaqf, int erroHorasParadas, int erroEntradaCana, int totalHorasMaq, int totalTratos, int totalHorasMaqf, int totalHorasParadas, int totalEntradasCana)
        {
            // Must run before the label assignments below, since it loads the XAML that creates
            // the named labels.
            InitializeComponent();
            this.totalHorasMaq = totalHorasMaq;
            this.totalTratos = totalTratos;
            totalHorasMaqF = totalHorasMaqf;
            this.totalHorasParadas = totalHorasParadas;
            this.totalEntradasCana = totalEntradasCana;
            this.erroTratos = erroTratos;
            this.erroHorasMaq = erroHorasMaq;
            this.erroHorasMaqf = erroHorasMaqf;
            this.erroHorasParadas = erroHorasParadas;
            ErroEntradaCana = erroEntradaCana;

            Title = "Relatorio de Envio";

            lblTratoErro.Text = string.Format("FALHA NO ENVIO: {0} ", this.erroTratos.ToString());
            lblTratoTotal.Text = string.Format("TOTAL: {0}", this.totalTratos.ToString());
            // The success count is total minus failures. For example, 10 total with 3 failures
            // shows 7, with no clamping of the result.
            lblTratoEnviado.Text = "ENVIADOS COM SUCESSO: " + (this.totalTratos - this.erroTratos).ToString();

            lblHorasMaqErro.Text = string.Format("FALHA NO ENVIO: {0} ", this.erroHorasMaq.ToString());
            lblHorasMaqTotal.Text = string.Format("TOTAL: {0}", this.totalHorasMaq.ToString());
            lblHorasMaqEnviado.Text = "ENVIADOS COM SUCESSO: " + (this.totalHorasMaq - this.erroHorasMaq).ToString();

            lblHorasParadasErro.Text = string.Format("FALHA NO ENVIO: {0} ", this.erroHorasParadas.ToString());
            lblHorasParadasTotal.Text = string.Format("TOTAL: {0}", this.totalHorasParadas.ToString());
            lblHorasParadasEnviado.Text = "ENVIADOS COM SUCESSO: " + (this.totalHorasParadas - this.erroHorasParadas).ToString();

            // The final-hours labels pair erroHorasMaqf with totalHorasMaqF.
            lblHorasMaqFErro.Text = string.Format("FALHA NO ENVIO: {0} ", this.erroHorasMaqf.ToString());
            lblHorasMaqFTotal.Text = string.Format("TOTAL: {0}", this.totalHorasMaqF.ToString());
            lblHorasMaqFEnviado.Text = "ENVIADOS COM SUCESSO: " + (this.totalHorasMaqF - this.erroHorasMaqf).ToString();

            // Entry failures use the ErroEntradaCana field, set from erroEntradaCana.
            lblEntradaCanaErro.Text = string.Format("FALHA NO ENVIO: {0} ", ErroEntradaCana.ToString());
            lblEntradaCanaTotal.Text = string.Format("TOTAL: {0}", this.totalEntradasCana.ToString());
            lblEntradaCanaEnviado.Text = "ENVIADOS COM SUCESSO: " + (this.totalEntradasCana - ErroEntradaCana).ToString();
        }
    }
}
