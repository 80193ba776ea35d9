using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// Shows a ABM value with its label from the global input helpers ("Wert - Bezeichnung");
    /// an unknown value is shown as the number, null as "<leer>".
    /// </summary>
    internal class ABMKonverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return "<leer>";
            int wert = System.Convert.ToInt32(value);
            string t = Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.ABM.Find(x => x.Wert == wert).Select(x => x.ToString()).FirstOrDefault();
            return t ?? value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
