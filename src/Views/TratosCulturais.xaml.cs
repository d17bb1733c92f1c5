/*
 * Code-behind for a page bound to a TratosCulturaisViewModel, which is created either empty or
 * from an existing TBTratosCulturais record. The two entry handlers turn each keystroke into a
 * right-aligned number with two decimals: they keep only the digits and put the dot back in. The
 * hardware back button is swallowed.
 */
using mibeTec.Models;
using mibeTec.ViewModels;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TratosCulturais : ContentPage
    {
        TratosCulturaisViewModel tratosCulturaisViewModel;

        public TratosCulturais()
        {
            InitializeComponent();
            tratosCulturaisViewModel = new TratosCulturaisViewModel();
            BindingContext = tratosCulturaisViewModel;
        }
        public TratosCulturais(TBTratosCulturais tBTratosCulturais)
        {
            InitializeComponent();
            tratosCulturaisViewModel = new TratosCulturaisViewModel(tBTratosCulturais);
            BindingContext = tratosCulturaisViewModel;
        }
        /// <summary>
        /// Returning true marks the press as handled, so the system back navigation does not
        /// happen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private void EtrAreaAplicada_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                Entry entry = (Entry)sender;
                string texto = Regex.Replace(e.NewTextValue, "[^0-9]", "").TrimStart('0');
                texto = texto.PadLeft(10);
                // Once there are more than ten digits, Remove keeps the first ten, so extra
                // keystrokes are dropped: "12345678901" becomes "12345678.90".
                if (texto.Length > 10)
                {
                    texto = texto.Remove(10);                       
                }
                // The dot goes at index 8 of the 10-character padded string. TrimEnd then strips a
                // trailing dot or spaces, and a single digit gets a zero before it: "5" is ".05".
                texto = texto.Insert(8, ".").TrimEnd('.',' ').Replace(". ", ".0");

                // Assigning Text raises TextChanged again. Formatting the new text gives the same
                // string, so this check ends the loop.
                if (entry.Text != texto)
                {
                    entry.Text = texto;
                }
            }
        }

        private void EtrQuantidade_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                Entry entry = (Entry)sender;
                string texto = Regex.Replace(e.NewTextValue, "[^0-9]", "").TrimStart('0');
                // Same mask as the area field, but twelve wide with the dot at index 10, allowing
                // up to ten integer digits.
                texto = texto.PadLeft(12);
                if (texto.Length > 12)
                {
                    texto = texto.Remove(12);                       
                }

                texto = texto.Insert(10, ".").TrimEnd('.',' ').Replace(". ", ".0");
                if (entry.Text != texto)
                {
                    entry.Text = texto;
                }
            }
        }
    }
}
