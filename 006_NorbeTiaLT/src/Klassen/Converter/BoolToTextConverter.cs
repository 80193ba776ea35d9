using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Shows a switch setting as "Ja" or "Nein".
    /// </summary>
    internal class BoolToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool wert)
                return wert ? Konstanten.Texte.AllgemeinJa : Konstanten.Texte.AllgemeinNein;
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
