/*
 * A Xamarin.Forms page for entering stoppage hours. Either constructor builds a
 * HorasParadasViewModel, from a key string or from an existing TBHorasParadas record, and sets it
 * as the BindingContext that the XAML bindings read. The hardware back button is disabled. Four
 * TextChanged handlers reduce their Entry input to digits and cap its length, and the two time
 * fields also get an "HH:MM" colon.
 */
using mibeTec.Models;
using mibeTec.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorasParadas : ContentPage
    {
        /// <summary>
        /// The same instance is the page's BindingContext.
        /// </summary>
        HorasParadasViewModel horasParadasViewModel;

        public HorasParadas(string chave)
        {
            InitializeComponent();

            horasParadasViewModel = new HorasParadasViewModel(chave);

            BindingContext = horasParadasViewModel;
        }

        public HorasParadas(TBHorasParadas tBHorasParadas)
        {
            InitializeComponent();

            horasParadasViewModel = new HorasParadasViewModel(tBHorasParadas);

            BindingContext = horasParadasViewModel;
        }

        /// <summary>
        /// Returning true marks the press as handled, so the hardware back button never pops this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private void etrQuantidadeHorasParadas_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (args.NewTextValue != args.OldTextValue)
            {
                Entry entry = (Entry)sender;
                // Every non-digit is stripped, including a colon the handler added earlier, so the
                // formatting is rebuilt from the digits on each change.
                string text = Regex.Replace(args.NewTextValue, @"[^0-9]", "");
                // At most six digits are kept, and the trim removes the padding. Example: "9"
                // gives "9", "1234567" gives "123456".
                text = text.PadRight(6);
                if (text.Length > 6)
                {
                    text = text.Remove(6);
                }
                text = text.TrimEnd(' ', ':');
                // Setting Text raises TextChanged again, but the second pass produces the same
                // string and skips the assignment, which ends the loop.
                if (entry.Text != text)
                {
                    entry.Text = text;
                }
            }
        }
        private void EtrNumeroParada_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (args.NewTextValue != args.OldTextValue)
            {
                Entry entry = (Entry)sender;
                string text = Regex.Replace(args.NewTextValue, @"[^0-9]", "");
                // Caps the stoppage number at three digits.
                text = text.PadRight(3);
                if (text.Length > 3)
                {
                    text = text.Remove(3);
                }
                text = text.TrimEnd(' ', ':');
                if (entry.Text != text)
                {
                    entry.Text = text;
                }
            }
        }

        private void etrHoraInicialHorasParadas_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (args.NewTextValue != args.OldTextValue)
            {
                Entry entry = (Entry)sender;
                string text = Regex.Replace(args.NewTextValue, @"[^0-9]", "");
                // Padding to four keeps Insert(2, ...) in range for short input. Example: "1"
                // becomes "1 :  " and trims to "1", "930" gives "93:0", "123456" gives "12:34",
                // and empty input ends up empty.
                text = text.PadRight(4);
                if (text.Length > 4)
                {
                    text = text.Remove(4);
                }
                // The trim drops the padding spaces and a trailing colon left when fewer than
                // three digits were typed.
                text = text.Insert(2, ":").TrimEnd(' ', ':');
                if (entry.Text != text)
                {
                    entry.Text = text;
                }
            }
        }
        private void EtrHoraFinal_TextChanged(object sender, TextChangedEventArgs args)
        {
            if (args.NewTextValue != args.OldTextValue)
            {
                Entry entry = (Entry)sender;
                string text = Regex.Replace(args.NewTextValue, @"[^0-9]", "");
                text = text.PadRight(4);
                if (text.Length > 4)
                {
                    text = text.Remove(4);
                }
                // Formats the end time the same way as the start time.
                text = text.Insert(2, ":").TrimEnd(' ', ':');
                if (entry.Text != text)
                {
                    entry.Text = text;
                }
            }
        }
    }
}
