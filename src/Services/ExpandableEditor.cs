/*
 * Editor that calls InvalidateMeasure on every text change, so layout measures it again and its
 * height can follow the text.
 */
using Xamarin.Forms;

namespace mibeTec.Services
{
    public class ExpandableEditor : Editor
    {
        public ExpandableEditor()
        {
            TextChanged += OnTextChanged;
        }

        ~ExpandableEditor()
        {
            TextChanged -= OnTextChanged;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            InvalidateMeasure();
        }
    }
}
