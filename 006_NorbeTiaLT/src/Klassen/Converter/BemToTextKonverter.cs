using System;
using System.Globalization;
using Xamarin.Forms;
using static NorbeTiaLT.Klassen.Konstanten;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Caption of the remark button in point editing: the step's BEM, or "keine Bemerkung" when it
    /// is empty.
    /// </summary>
    internal class BemToTextKonverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string bem = value as string;
            return string.IsNullOrWhiteSpace(bem) ? Texte.PunktKeineBemerkung : bem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            return text == Texte.PunktKeineBemerkung ? string.Empty : text;
        }
    }
}
