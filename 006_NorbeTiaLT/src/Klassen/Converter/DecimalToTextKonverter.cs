using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Shows a number as text in the current culture; an int parameter sets the decimal places.
    /// Null is shown as an empty text.
    /// </summary>
    internal class DecimalToTextKonverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Formatieren(value, parameter);
        }

        internal static string Formatieren(object value, object parameter)
        {
            if (value == null) return string.Empty;
            if (value is decimal || value is double || value is float || value is int || value is long)
            {
                decimal zahl = System.Convert.ToDecimal(value);
                if (parameter is int stellen) return zahl.ToString("N" + stellen.ToString());
                return zahl.ToString();
            }
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
