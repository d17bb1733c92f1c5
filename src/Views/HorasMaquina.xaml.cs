/*
 * Code-behind for a machine-hours form that binds its XAML to a view model and reformats three
 * entries as the user types. Each handler keeps only digits and lays them into a fixed-width
 * pattern. Writing the result back raises TextChanged again, which is harmless because the
 * reformatted text already matches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using mibeTec.ViewModels;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorasMaquina : ContentPage
    {
        /// <summary>
        /// Created by whichever constructor runs and used as the page's BindingContext.
        /// </summary>
        HorasMaquinaViewModel horasMaquinaViewModel { get; set; }

        public HorasMaquina(string chave)
        {
            InitializeComponent();

            horasMaquinaViewModel = new HorasMaquinaViewModel(chave);

            this.BindingContext = horasMaquinaViewModel;
        }

        /// <summary>
        /// Builds the view model from an existing record instead of a key.
        /// </summary>
        public HorasMaquina(Models.TBHorasMaquina tBHorasMaquina)
        {
            InitializeComponent();

            horasMaquinaViewModel = new HorasMaquinaViewModel(tBHorasMaquina);

            this.BindingContext = horasMaquinaViewModel;
        }


        /// <summary>
        /// Returning true consumes the hardware back press, so the page is not popped by it.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        private void EtrQuantidade_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var entry = (Entry)sender;
                string formatedInput = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                // Padding on the right and then trimming trailing spaces keeps the first six
                // digits, so "12a34" becomes "1234".
                formatedInput = formatedInput.PadRight(6);

                if (formatedInput.Length > 6)
                    formatedInput = formatedInput.Remove(6);

                formatedInput = formatedInput.TrimEnd(' ', ':');

                if (entry.Text != formatedInput) entry.Text = formatedInput;


            }
        }

        private void EtrHoraInicial_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                //Formatador de horas XX:XX
                var entry = (Entry)sender;
                string formatedInput = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                // Left padding fills from the right, so "930" becomes " 9:30" with a leading
                // space, and empty input trims back to "".
                formatedInput = formatedInput.PadLeft(4);

                if (formatedInput.Length > 4)
                    formatedInput = formatedInput.Remove(4);

                formatedInput = formatedInput.Insert(2, ":").TrimEnd(' ', ':');

                if (entry.Text != formatedInput) entry.Text = formatedInput;


            }
        }

        private void EtrHorimetroInicial_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var entry = (Entry)sender;
                string formatedInput = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                formatedInput = formatedInput.PadLeft(11);

                //Trim to maximum of 11 numbers
                if (formatedInput.Length > 11)
                    formatedInput = formatedInput.Remove(11);

                // The dot goes before the last digit, so "12345" becomes "1234.5" behind six
                // leading spaces.
                formatedInput = formatedInput.Insert(10, ".").TrimEnd(' ', '.');

                // Comparing before assigning stops the re-raised event from looping.
                if (entry.Text != formatedInput) entry.Text = formatedInput;


            }
        }
    }
}
