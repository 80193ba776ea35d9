/*
 * Creates a bold GsButton in the given background colour, small font by default. On the accent
 * colour it uses dark text, on any other colour light text; the parameterless form uses
 * ControlHintergrundfarbe2 with light text.
 */
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class GsMobileButtonClassic : GsButton
    {
        public GsMobileButtonClassic(Color backgroundColor,NamedSize FontSize = NamedSize.Small) : base(eFont.TextBold, FontSize)
        {
            BackgroundColor = backgroundColor;
            if (backgroundColor == Farben.AkzentFarbe)
                TextColor = Farben.TextFarbeDunkel;
            else
                TextColor = Farben.TextFarbeHell;
        }        

        public GsMobileButtonClassic() : base(eFont.TextBold, NamedSize.Small)
        {
            BackgroundColor = Farben.ControlHintergrundfarbe2;
            TextColor = Farben.TextFarbeHell;
        }

        public object Tag { get; set; }
    }
}
