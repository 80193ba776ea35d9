/*
 * Central font helpers for the GS controls: they map an eFont value to an embedded font family
 * string and a NamedSize to a number for the device. The standard names are public static fields,
 * so changing them before any control is built changes what Standard, StandardMedium and
 * StandardMonoSpace resolve to. The Picker and Entry controls here call GetFontFamily and
 * GetNamedSize whenever their font is set.
 */
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsControls
    {
        public static Color FensterHintergrundfarbe { get; set; }

        public static string StandardMonoSpace = "CascadiaCode";
        /// <summary>
        /// Android embedded font strings take the form font file name, then #, then the family name
        /// inside that file.
        /// </summary>
        public static string StandardSchrift = "Roboto-Light.ttf#Roboto Light";
        public static string StandardSchriftMedium = "Roboto-Medium.ttf#Roboto Medium";

        public static double GetNamedSize(NamedSize size, System.Type targetElementType)
        {
            // Passing the control type lets the platform return a size suited to that kind of
            // view.
            return Device.GetNamedSize(size, targetElementType);
        }

        public static void Init()
        {
        }

        /// <summary>
        /// Die Namen der eingebetteten Schriften abhängig vom Wert zurückgeben
        /// </summary>
        public static string GetFontFamily(eFont Wert)
        {
            // Stays null on every platform except Android, because the switch below is only
            // entered there.
            string Ausgabe = null;

            // Compares against the literal platform name, so iOS and any other runtime skip the
            // switch and get null.
            if (Device.RuntimePlatform == "Android")
            {
                switch (Wert)
                {
                    case eFont.Roboto_Black: Ausgabe = "Roboto-Black.ttf#Roboto Black"; break;
                    case eFont.Roboto_BlackItalic: Ausgabe = "Roboto-BlackItalic.ttf#Roboto Black"; break;

                    case eFont.Roboto_Bold: Ausgabe = "Roboto-Bold.ttf#Roboto"; break;
                    case eFont.Roboto_BoldItalic: Ausgabe = "Roboto-BoldItalic.ttf#Roboto"; break;
                    case eFont.Roboto_Italic: Ausgabe = "Roboto-Italic.ttf#Roboto"; break;

                    case eFont.Roboto_Light: Ausgabe = "Roboto-Light.ttf#Roboto Light"; break;
                    case eFont.Roboto_LightItalic: Ausgabe = "Roboto-LightItalic.ttf#Roboto Light"; break;

                    case eFont.Roboto_Medium: Ausgabe = "Roboto-Medium.ttf#Roboto Medium"; break;
                    case eFont.Roboto_MediumItalic: Ausgabe = "Roboto-MediumItalic.ttf#Roboto Medium"; break;
                    case eFont.Roboto_Regular: Ausgabe = "Roboto-Regular.ttf#Roboto"; break;

                    case eFont.Roboto_Thin: Ausgabe = "Roboto-Thin.ttf#Roboto Thin"; break;
                    case eFont.Roboto_ThinItalic: Ausgabe = "Roboto-ThinItalic.ttf#Roboto Thin"; break;

                    // These three are passed as plain names with no file part.
                    case eFont.CascadiaCode: Ausgabe = "CascadiaCode"; break;
                    case eFont.DinNextRegular: Ausgabe = "DinNextRegular"; break;
                    case eFont.DinNextMedium: Ausgabe = "DinNextMedium"; break;

                    case eFont.Standard: Ausgabe = StandardSchrift; break;
                    case eFont.StandardMedium: Ausgabe = StandardSchriftMedium; break;
                    case eFont.StandardMonoSpace: Ausgabe = StandardMonoSpace; break;

                    // The app's names: bold ones take the medium font, tabular data the mono font.
                    case eFont.B: case eFont.Bold: case eFont.Fett: case eFont.TextBold: case eFont.SmallBold: case eFont.GoogleSansMedium: Ausgabe = StandardSchriftMedium; break;
                    case eFont.Daten: case eFont.CourierBold24: Ausgabe = StandardMonoSpace; break;


                    // Any eFont member without its own case falls back to the standard light font.
                    default: Ausgabe = StandardSchrift; break;
                }
            }

            return Ausgabe;
        }
    }
}
