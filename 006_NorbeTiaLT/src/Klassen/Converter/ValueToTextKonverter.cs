/*
 * Shows a value as text, with "-" in place of null, empty or blank input, and puts the converter
 * parameter and a line break in front as a label. ConvertBack takes off the same label when the
 * text starts with it. For example, an empty value with parameter "Höhe" is shown as "Höhe", a
 * line break and "-".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    internal class ValueToTextKonverter : IValueConverter
    {

        /// <summary>
        /// Holds the prefix built from the parameter of the current Convert or ConvertBack call.
        /// </summary>
        private string Präfix = null;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) value = string.Empty;
            var text = value.ToString();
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

            // The prefix is built from this call's parameter, as in Convert.
            if (parameter != null && !string.IsNullOrWhiteSpace(parameter.ToString()))
                Präfix = parameter.ToString() + Environment.NewLine;
            else
                Präfix = string.Empty;
            // Text that does not start with the label comes back unchanged, and a shown "-" comes
            // back as "-" and not as the empty original.
            if (Präfix.Length > 0 && text.StartsWith(Präfix))
            {
                text = text.Substring(Präfix.Length);
            }
            return text.ToString();
        }
    }
}
