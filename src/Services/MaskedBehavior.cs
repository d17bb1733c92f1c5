/*
 * Entry behavior that applies a fixed-format mask as the user types: in Mask, 'X' marks a free
 * character and any other character is a literal that gets inserted at its index. SetPositions
 * turns the mask into an index-to-literal map, and the text handler uses that map on every change.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace mibeTec.Services
{
    public class MaskedBehavior : Behavior<Entry>
    {
        string _mask = "";
        public string Mask
        {
            get
            {
                return _mask;
            }

            set
            {
                _mask = value;
                SetPositions();
            }
        }
        IDictionary<int, char> _positions;

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }


        /// <summary>
        /// An empty or null mask sets the map to null, which turns masking off. Mask "XX/XX" gives
        /// {2: '/'}.
        /// </summary>
        void SetPositions()
        {
            if (String.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var dictionary = new Dictionary<int, char>();

            for (int i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                    dictionary.Add(i, Mask[i]);
            }

            _positions = dictionary;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            Entry entry = sender as Entry;

            string text = entry.Text;

            if (string.IsNullOrWhiteSpace(text) || _positions == null)
                return;

            // Text longer than the mask loses its last character; setting the shorter text fires
            // this handler again.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }



            // A literal is inserted only once the text reaches its index. With "XX/XX", typing
            // "123" becomes "12/3".
            foreach (var position in _positions)
            {
                if (text.Length >= position.Key + 1)
                {
                    var value = position.Value.ToString();

                    if (text.Substring(position.Key, 1) != value)
                        text = text.Insert(position.Key, value);
                }
            }

            if (entry.Text != text)
                entry.Text = text;
        }
    }
}
