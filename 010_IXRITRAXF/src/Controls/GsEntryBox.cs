/*
 * An Entry that shares the font, colour and Grid placement helpers of the other GS controls. With
 * a numeric keyboard it turns every typed dot into a comma, so decimal input always shows a comma
 * separator.
 */
using IXRITRA.XF.Funktionen;
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsEntryBox : Entry, IGsControlExtensionGrid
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

        public GsEntryBox() : this(eFont.Standard, NamedSize.Subtitle)
        { }

        public GsEntryBox(NamedSize FontSize = NamedSize.Subtitle) : this(eFont.Standard, FontSize)
        { }

        public GsEntryBox(eFont Font = eFont.Standard, NamedSize FontSize = NamedSize.Subtitle) : base()
        {
            SetFont(Font, FontSize);

            SetColor();
        }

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
            // Changes only the size; the font family set at construction is kept.
            base.FontSize = GsControls.GetNamedSize(FontSize, typeof(Entry));
        }

        public void SetFont(eFont Font, NamedSize FontSize)
        {
            FontFamily = GsControls.GetFontFamily(Font);
            base.FontSize = GsControls.GetNamedSize(FontSize, typeof(Entry));
        }

        protected override void OnTextChanged(string oldValue, string newValue)
        {
            base.OnTextChanged(oldValue, newValue);

            // Assigning Text here raises OnTextChanged again, and on that second pass no dot is
            // left, so the recursion stops after one extra call. For example, typing 3.5 gives
            // 3,5. The check reads Text rather than newValue and is skipped for null text and for
            // any keyboard other than Numeric.
            if (Keyboard == Keyboard.Numeric && Text != null && Text.Contains("."))
                Text = Text.Replace('.', ',');
        }//OnTextChanged
    }//Ende class gsEntry
}
