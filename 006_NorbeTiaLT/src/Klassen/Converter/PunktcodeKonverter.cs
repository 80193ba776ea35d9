/*
 * Maps point codes to list icons for binding and maps code names back to enum values. Convert
 * picks its case from the runtime type of the value and the target type. Calculation-step rows
 * prefer the icon of their symbol text and fall back to the icon of their point code.
 */
using NorbeTia.Datenbank.Projekt;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    internal class PunktcodeKonverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value.GetType() == typeof(int) && targetType == typeof(string))
            {
                // The boxed int is read as the point-code enum; the icon is returned even though
                // the target type is string.
                NorbeTia.Datenbank.Projekt.ePunktcode punktcode = (NorbeTia.Datenbank.Projekt.ePunktcode)value;//int
                return ImageSourceByPunktcode(punktcode);
            }
            else if (value != null && value.GetType() == typeof(BerechnungsschrittWerte) && targetType == typeof(ImageSource))
            {
                BerechnungsschrittWerte row = (BerechnungsschrittWerte)value;
                if (!string.IsNullOrWhiteSpace(row.SY))
                {
                    // If there is no image for the symbol, the row's point code decides the icon
                    // instead.
                    ImageSource imageSource = Funktionen.GetSyImageSource(row.SY, Konstanten.Größen.ListIconSize, eSVGColor.farbig, false);
                    if (imageSource != null)
                        return imageSource;
                    else
                        return ImageSourceByPunktcode((NorbeTia.Datenbank.Projekt.ePunktcode)row.PCODE.GetValueOrDefault());
                }
                else
                    return ImageSourceByPunktcode((NorbeTia.Datenbank.Projekt.ePunktcode)row.PCODE.GetValueOrDefault());
            }
            else if (targetType == typeof(ImageSource))
            {
                // A null value is shown with the LFP_DC icon; a value that is neither the enum nor
                // a boxed int fails the cast.
                if (value == null) value = NorbeTia.Datenbank.Projekt.ePunktcode.LFP_DC;
                return ImageSourceByPunktcode((NorbeTia.Datenbank.Projekt.ePunktcode)value);
            }
            else
                return NorbeTia.Datenbank.Projekt.ePunktcode.LFP_DC;
        }
        private ImageSource ImageSourceByPunktcode(NorbeTia.Datenbank.Projekt.ePunktcode punktcode)
        {
            switch (punktcode)
            {
                case ePunktcode.LFP_DC:
                    return Konstanten.Icons.RoterPunkt.Farbig.File;
                case ePunktcode.LFP_Control:
                    return Konstanten.Icons.KontrollPunkt.Farbig.File;
                case ePunktcode.LFP_Ignorieren:
                    return Konstanten.Icons.PunktIgnorieren.Farbig.File;
            }
            // Codes without their own case fall back to the red point icon.
            return Konstanten.Icons.RoterPunkt.Farbig.File;
        }
        public string[] EnumValues
        {
            get
            {
                return Enum.GetNames(typeof(NorbeTia.Datenbank.Projekt.ePunktcode));
            }
        }

        /// <summary>
        /// Only the three codes that have their own icon are offered, in this order.
        /// </summary>
        public string[] GPSValues
        {
            get
            {
                List<string> gps = new List<string>();
                gps.Add(Enum.GetName(typeof(NorbeTia.Datenbank.Projekt.ePunktcode), ePunktcode.LFP_DC));
                gps.Add(Enum.GetName(typeof(NorbeTia.Datenbank.Projekt.ePunktcode), ePunktcode.LFP_Control));
                gps.Add(Enum.GetName(typeof(NorbeTia.Datenbank.Projekt.ePunktcode), ePunktcode.LFP_Ignorieren));

                return gps.ToArray();
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value.GetType() == typeof(string))
                return (ePunktcode)Enum.Parse(typeof(ePunktcode), value.ToString());
            else
                return -1;
        }
    }
}
