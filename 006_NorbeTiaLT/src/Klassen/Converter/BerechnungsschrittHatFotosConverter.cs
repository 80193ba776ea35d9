using NorbeTia.Datenbank.Projekt;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    /// <summary>
    /// True when photos (Blobs of type Foto) are stored for the bound step in the active project;
    /// shows the camera icon in the step list.
    /// </summary>
    internal class BerechnungsschrittHatFotosConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Berechnungsschritt schritt) || Projektmanager.Instanz.AktivesProjekt == null)
                return false;
            return Projektmanager.Instanz.AktivesProjekt.Blobs.GetFotos(schritt.ID).CountAsync().Result > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
