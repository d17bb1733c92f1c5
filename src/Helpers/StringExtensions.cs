using System.Globalization;
using System.Linq;
using System.Text;

namespace mibeTec.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Drops the accents, e.g. "Colhedora Ágil" becomes "Colhedora Agil".
        /// </summary>
        public static string RemoveAccents(this string text)
        {
            var letters = text.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(letters.ToArray()).Normalize(NormalizationForm.FormC);
        }
    }
}
