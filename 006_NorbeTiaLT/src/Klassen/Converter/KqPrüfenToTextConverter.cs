using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Shows the stored KQ check mode (GNSS_AllgemeineEinstellungen.KQ_prüfen) as the text the
    /// settings page offers for it: 0 checks the position only, 1 position and height.
    /// </summary>
    internal class KqPrüfenToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int modus)
                return modus == 1 ? Konstanten.Texte.EinstellungenKqPositionHöhe : Konstanten.Texte.EinstellungenKqNurPosition;
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
