/*
 * Hosts a page bound to a FinalizarHorasMaquinaViewModel, built from either a key string or an
 * existing TBFinalizarHorasMaquina record. The hardware back button is blocked. Two handlers
 * reformat entry text as it is typed: one into a number with one decimal digit, the other into two
 * digits, a colon and two digits.
 */
using System;
using System.Text.RegularExpressions;
using mibeTec.Models;
using mibeTec.Services;
using mibeTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalizarHorasMaquina : ContentPage
    {
        FinalizarHorasMaquinaViewModel finalizarHorasMaquinaViewModel;

        public FinalizarHorasMaquina(string chave)
        {
            InitializeComponent();
            finalizarHorasMaquinaViewModel = new FinalizarHorasMaquinaViewModel(chave);
            BindingContext = finalizarHorasMaquinaViewModel;
        }

        public FinalizarHorasMaquina(TBFinalizarHorasMaquina tBFinalizarHorasMaquina)
        {
            InitializeComponent();
            finalizarHorasMaquinaViewModel = new FinalizarHorasMaquinaViewModel(tBFinalizarHorasMaquina);
            BindingContext = finalizarHorasMaquinaViewModel;
        }

        /// <summary>
        /// Returning true consumes the back press, so the page is not popped by it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private void EtrHorimetroInicial_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var entry = (Entry)sender;
                // Keeps at most ten digits, the last one after the point: "123" becomes "12.3"
                // left-padded with spaces, and "12345678901" becomes "123456789.0"; empty text
                // stays empty once the trailing point is trimmed.
                var text = Regex.Replace(e.NewTextValue, "[^0-9]", "");
                text = text.PadLeft(10);
                if (text.Length > 10)
                {
                    text = text.Remove(10);
                }
                text = text.Insert(9, ".").TrimEnd(new char[] { ' ', '.' });
                // Setting Text raises this handler again, but reformatted text maps to itself, so
                // this check ends the loop.
                if (entry.Text != text)
                {
                    entry.Text = text;
                }
            }
        }

        private void EtrHoraFinalFinalizarHorasMaquina_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var entry = (Entry)sender;
                // Keeps four digits with a colon after the second: "1234" gives "12:34", "123"
                // gives "12:3", and "9" gives "9" once padding and colon are trimmed.
                var text = Regex.Replace(e.NewTextValue, "[^0-9]", "");
                text = text.PadRight(4);
                if (text.Length > 4)
                {
                    text = text.Remove(4);
                }
                text = text.Insert(2, ":").TrimEnd(new char[] { ' ', ':' });
                if (entry.Text != text)
                {
                    entry.Text = text;
                }
            }
        }

        private void EtrQuantidade1_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }
    }
}
