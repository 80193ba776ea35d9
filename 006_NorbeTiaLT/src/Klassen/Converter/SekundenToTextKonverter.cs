/*
 * Formats a number of seconds as text ending in " Sekunden". Only decimal, int and double values
 * are formatted; other values return their plain text and null gives an empty string. An int
 * parameter sets the number of decimals through the "N" format. Conversion back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen.Converter
{
    internal class SekundenToTextKonverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {

                if (targetType == typeof(string))
                {
                    if (value.GetType() == typeof(decimal))
                    {
                        decimal meter = (decimal)value;
                        // With parameter 1 the format is "N1", so a decimal 12.345 becomes "12.3
                        // Sekunden" under an English culture and "12,3 Sekunden" under a German
                        // one.
                        if (parameter != null && parameter.GetType() == typeof(int))
                        {
                            return meter.ToString("N" + ((int)parameter).ToString()) + " Sekunden";
                        }

                        // Without an int parameter the default ToString is used, so no group
                        // separators are added.
                        return meter.ToString() + " Sekunden";
                    }

                    if (value.GetType() == typeof(int))
                    {
                        int meter = (int)value;
                        if (parameter != null && parameter.GetType() == typeof(int))
                        {
                            // "N" also adds group separators, so 1234 with parameter 0 gives
                            // "1,234 Sekunden" under an English culture.
                            return meter.ToString("N" + ((int)parameter).ToString()) + " Sekunden";
                        }

                        return meter.ToString() + " Sekunden";
                    }

                    if (value.GetType() == typeof(double))
                    {
                        double meter = (double)value;
                        if (parameter != null && parameter.GetType() == typeof(int))
                        {
                            // The formatting uses the current thread culture and not the culture
                            // argument.
                            return meter.ToString("N" + ((int)parameter).ToString()) + " Sekunden";
                        }

                        return meter.ToString() + " Sekunden";
                    }
                }

                return value.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
