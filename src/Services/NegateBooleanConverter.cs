using System;
using System.Globalization;
using Xamarin.Forms;

namespace mibeTec.Services
{
    /// <summary>
    /// Binds the opposite of a boolean, e.g. IsEnabled to IsBusy.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
