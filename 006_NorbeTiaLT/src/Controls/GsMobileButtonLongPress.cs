/*
 * Creates a bold GsButton whose text is dark on the accent colour and light on any other colour,
 * in medium font. The parameterless form is small, ControlHintergrundfarbe2 with light text.
 */
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class GsMobileButtonLongPress : IXRITRA.XF.Controls.GsButton
    {
        public GsMobileButtonLongPress(Color backgroundColor) : base(eFont.TextBold, NamedSize.Medium)
        {
            BackgroundColor = backgroundColor;
            if (backgroundColor == Farben.AkzentFarbe)
                TextColor = Farben.TextFarbeDunkel;
            else
                TextColor = Farben.TextFarbeHell;
        }

        public GsMobileButtonLongPress() : base(eFont.TextBold, NamedSize.Small)
        {
            BackgroundColor = Farben.ControlHintergrundfarbe2;
            TextColor = Farben.TextFarbeHell;
        }
    }
}
