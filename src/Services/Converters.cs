/*
 * Json.NET resolver that lowercases every property name, and a one-way binding converter turning a
 * base64 string into an image source.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace mibeTec.Services
{
    public class LowercaseContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            return propertyName.ToLower();
        }
    }
    public class Base64Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var base64 = value as string;

            if (string.IsNullOrEmpty(base64))
            {
                return null;
            }

            // The factory decodes the string anew each time the image asks for a stream, so bad
            // base64 throws only then, not here.
            return ImageSource.FromStream(
                    () => new System.IO.MemoryStream(System.Convert.FromBase64String(base64)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
