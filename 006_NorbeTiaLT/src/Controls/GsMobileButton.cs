/*
 * Configures a DevExpress SimpleButton with the app's corner radius, text font, named font size
 * and light text colour. The parameterless form uses ControlHintergrundfarbe2 as background.
 * Disabled colours are derived from the normal ones.
 */
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class GsMobileButton : DevExpress.XamarinForms.Editors.SimpleButton
    {
        public GsMobileButton() : this(Farben.ControlHintergrundfarbe2)
        { }

        public GsMobileButton(Color backgroundColor, NamedSize FontSize = NamedSize.Medium)
        {
            CornerRadius = Größen.CornerRadius;
            FontFamily = GsControls.GetFontFamily(eFont.Text);
            base.FontSize = Device.GetNamedSize(FontSize, typeof(DevExpress.XamarinForms.Editors.SimpleButton));
            IconColor = Color.Default;
            BackgroundColor = backgroundColor;
            TextColor= Farben.TextFarbeHell;
            DisabledBackgroundColor = backgroundColor.AddLuminosity(0.05);
            // Relies on TextColor having been set just above; the disabled text is that colour
            // darkened by 0.5 luminosity.
            DisabledTextColor= TextColor.AddLuminosity(-0.5);
            
        }

        /// <summary>
        /// Free payload; GsActionSheet stores the GsActionSheetItem here.
        /// </summary>
        public object Tag { get; set; }
    }
}
