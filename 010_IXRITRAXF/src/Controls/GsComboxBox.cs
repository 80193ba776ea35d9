/*
 * A Picker that can be placed in a Grid through its own Row, Colum and span properties. At
 * construction it takes its font from GsControls and its text colour from the system dark-mode
 * setting.
 */
using IXRITRA.XF.Funktionen;
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsComboxBox : Picker, IGsControlExtensionGrid
    {
        public int ColumnSpan
        {
            get { return Grid.GetColumnSpan(this); }
            set { Grid.SetColumnSpan(this, value); }
        }

        public int Colum
        {
            get { return Grid.GetColumn(this); }
            set { Grid.SetColumn(this, value); }
        }

        public int Row
        {
            get { return Grid.GetRow(this); }
            set { Grid.SetRow(this, value); }
        }

        public int RowSpan
        {
            get { return Grid.GetRowSpan(this); }
            set { Grid.SetRowSpan(this, value); }
        }

        public GsComboxBox() : this(eFont.Standard, NamedSize.Subtitle)
        { }

        public GsComboxBox(NamedSize FontSize = NamedSize.Subtitle) : this(eFont.Standard, FontSize)
        { }

        public GsComboxBox(eFont Font = eFont.Standard, NamedSize FontSize = NamedSize.Subtitle) : base()
        {
            TextColor = Color.Black;

            // Family and size are both resolved through GsControls, and the size is measured for
            // the Picker type.
            SetFont(Font, FontSize);

            SetColor();
        }

        /// <summary>
        /// Called only from the constructor, so a theme change while the control exists does not
        /// recolour it.
        /// </summary>
        private void SetColor()
        {
            if (Betriebssystem.IstDarkMode())
            {
                TextColor = Color.White;
            }
            else
            {
                TextColor = Color.Black;
            }
        }

        public void SetFontSize(NamedSize FontSize)
        {
            base.FontSize = GsControls.GetNamedSize(FontSize, typeof(Picker));
        }

        public void SetFont(eFont Font, NamedSize FontSize)
        {
			// GetFontFamily returns null on platforms other than Android, which leaves the
			// platform's default font in place.
			FontFamily = GsControls.GetFontFamily(Font);
            base.FontSize = GsControls.GetNamedSize(FontSize, typeof(Picker));
        }
    }
}
