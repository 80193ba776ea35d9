using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Shows the DISTO offset (stored in metres) in millimetres, as the dialog's title
    /// "DISTO-Offset in Millimeter" says; an int parameter gives the metre decimals kept, so 3
    /// gives whole millimetres (0.016 gives "16 mm").
    /// </summary>
    internal class ConverterDistoOffset : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            double meter = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            int stellen = parameter is int p ? Math.Max(p - 3, 0) : 0;
            return (meter * 1000).ToString("N" + stellen, culture) + " mm";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString().Replace("mm", "").Trim();
            if (double.TryParse(text, NumberStyles.Number, culture, out double mm))
                return mm / 1000;
            return null;
        }
    }
}
