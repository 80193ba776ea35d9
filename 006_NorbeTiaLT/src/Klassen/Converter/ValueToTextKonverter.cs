using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Shows a value as text, with the parameter as a heading on its own line; ConvertBack strips
    /// that heading again.
    /// </summary>
    internal class ValueToTextKonverter : IValueConverter
    {

        /// <summary>
        /// Remembers the prefix from the last Convert call, so ConvertBack depends on Convert
        /// having run first, and one instance shared by bindings with different parameters will
        /// strip the wrong prefix.
        /// </summary>
        private string Präfix = null;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) value = string.Empty;
            var text = value.ToString();
            // Null, empty and whitespace-only values are shown as "-".
            if (string.IsNullOrWhiteSpace(text))
                text = "-";


            if (parameter != null && !string.IsNullOrWhiteSpace(parameter.ToString()))
                Präfix = parameter.ToString() + Environment.NewLine;
            else
                Präfix = string.Empty;

            return Präfix + text.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value.ToString(); ;

            // Throws if ConvertBack runs before any Convert, because Präfix is still null then.
            if (Präfix.Length > 0 && text.StartsWith(Präfix))
            {
                text = text.Substring(Präfix.Length);
            }
            return text.ToString();
        }
    }
}
