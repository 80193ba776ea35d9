/*
 * Editor with grid placement properties backed by the Grid attached properties, and font family
 * and size resolved through GsControls. The text color is set once at construction: white in dark
 * mode, black otherwise.
 */
using Xamarin.Forms;

using IXRITRA.XF.Funktionen;

namespace IXRITRA.XF.Controls
{
	public class GsTextEditor : Editor, IGsControlExtensionGrid
	{
		public int ColumnSpan
		{
			get
			{
				return Grid.GetColumnSpan(this);
			}
			set
			{
				Grid.SetColumnSpan(this, value);
			}
		}

		public int Colum
		{
			get
			{
				return Grid.GetColumn(this);
			}
			set
			{
				Grid.SetColumn(this, value);
			}
		}
		public int Row
		{
			get
			{
				return Grid.GetRow(this);
			}
			set
			{
				Grid.SetRow(this, value);
			}
		}

		public int RowSpan
		{
			get
			{
				return Grid.GetRowSpan(this);
			}
			set
			{
				Grid.SetRowSpan(this, value);
			}
		}

		/// <summary>
		/// The parameterless and size-only constructors chain to the full one with the standard
		/// font.
		/// </summary>
		public GsTextEditor() : this(eFont.Standard, NamedSize.Subtitle) { }

		public GsTextEditor(NamedSize FontSize = NamedSize.Subtitle) : this(eFont.Standard, FontSize) { }

		public GsTextEditor(eFont Font = eFont.Standard, NamedSize FontSize = NamedSize.Subtitle)
		{
			SetFont(Font, FontSize);
			SetColor();
		}

		/// <summary>
		/// Called only from the constructor, so a later theme change does not recolor the editor.
		/// </summary>
		private void SetColor()
		{
			if (Betriebssystem.IstDarkMode())
				TextColor = Color.White;
			else
				TextColor = Color.Black;
		}

		public void SetFontSize(NamedSize FontSize)
		{
			this.FontSize = GsControls.GetNamedSize(FontSize, typeof(Editor));
		}

		public void SetFont(eFont Font, NamedSize FontSize)
		{
			this.FontFamily = GsControls.GetFontFamily(Font);
			this.FontSize = GsControls.GetNamedSize(FontSize, typeof(Editor));
		}

	}
}
