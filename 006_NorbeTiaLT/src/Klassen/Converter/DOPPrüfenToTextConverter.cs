using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Shows the stored DOP check mode (GNSS_AllgemeineEinstellungen.DOP_prüfen) as the text the
    /// settings page offers for it: 0 is PDOP, 1 is HDOP.
    /// </summary>
    internal class DOPPrüfenToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int modus)
                return modus == 1 ? Konstanten.Texte.EinstellungenHDOP : Konstanten.Texte.EinstellungenPDOP;
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
