using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Shows a length in meters as text with the unit (an int parameter sets the decimal places,
    /// e.g. 1.5m with parameter 3 gives "1,500 m" under de-DE); ConvertBack reads the number again.
    /// </summary>
    internal class MeterToTextKonverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = DecimalToTextKonverter.Formatieren(value, parameter);
            return text.Length == 0 ? text : text + " m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString().Replace("m", "").Trim();
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal meter))
                return System.Convert.ChangeType(meter, Nullable.GetUnderlyingType(targetType) ?? targetType, CultureInfo.InvariantCulture);
            return null;
        }
    }
}
