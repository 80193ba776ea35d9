/*
 * Builds on GsMobileButton, adding a 2-unit black border and showing the given image as the
 * button's icon.
 */
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class GsMobileImageButton : GsMobileButton
    {
        public GsMobileImageButton(ImageSource Source) : base()
        {
            BorderColor = Farben.Schwarz;
            BorderThickness = 2;
            BackgroundColor = Farben.ControlHintergrundfarbe2;
            Icon = Source;

        }
    }
}
