/*
 * Binds the page to an EntradaCanaViewModel built from either a key string or a TBEntradaCana
 * record. The quantity entry's TextChanged handler turns typed digits into a number with two fixed
 * decimals.
 */
using mibeTec.Models;
using mibeTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntradaCana : ContentPage
    {
        readonly EntradaCanaViewModel EntradaCanaViewModel;

        public EntradaCana(string chave)
        {
            EntradaCanaViewModel = new EntradaCanaViewModel(chave);
            BindingContext = EntradaCanaViewModel;
            // If loading the XAML fails, the message goes to the console and the page is still
            // built, with the view model already bound.
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        public EntradaCana(TBEntradaCana ficha)
        {
            EntradaCanaViewModel = new EntradaCanaViewModel(ficha);
            BindingContext = EntradaCanaViewModel;
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }       

        void EtrQuantidade_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var entry = (Entry)sender;
                string entryText = Regex.Replace(e.NewTextValue, "[^0-9]", "").TrimStart('0'); // Entrada nao numerica nao válida
                // Padding the digits to ten columns puts the last two after position 8, so "12345"
                // becomes "123.45".
                entryText = entryText.PadLeft(10);
                // Digits past the tenth are dropped, so "12345678901" gives "12345678.90".
                if (entryText.Length > 10)
                    entryText = entryText.Remove(10);
                // Empty input becomes all blanks plus a dot, and trimming leaves "". A single digit
                // gets a zero before it: "5" becomes ".05".
                entryText = entryText.Insert(8, ".").TrimEnd('.', ' ').Replace(". ", ".0");
                entryText = entryText.TrimStart(' ');
                // Setting Text raises TextChanged again. Formatting the new text gives the same
                // text, so this check stops the loop.
                if (entry.Text != entryText)
                {
                    entry.Text = entryText;
                }
            }

        }
        
    }
}
