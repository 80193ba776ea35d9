/*
 * Turns a symbol key into display text from the project's input-help symbol list and puts the
 * converter parameter in front as a prefix. The first matching entry's text is used, the raw key
 * when there is no match, and "<leer>" for null or empty input. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    internal class SYKonverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string prefix = string.Empty;
            if (parameter != null)
                prefix = parameter.ToString();


            if (value != null)
            {

                if (targetType == typeof(string))
                {
                    string sy = (string)value;
                    // With several entries for the same key, the first one in list order wins.
                    string t = Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.Find(x => x.SY == sy).Select(x => x.ToString()).FirstOrDefault();

                    if (t == null)
                    {
                        t = sy;
                    }

                    if (!t.Any()) t = "<leer>";
                    return prefix + t;
                }

                // For target types other than string, the value's own text is returned with the
                // prefix.
                return prefix + value.ToString();
            }
            else
            {
                return prefix + "<leer>";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
