/*
 * Label with the same font, dark-mode color and grid placement helpers as the other Gs controls.
 * It adds a factory for a heading label and a write-only text setter that marshals updates to the
 * main thread.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

using IXRITRA.XF.Funktionen;

namespace IXRITRA.XF.Controls
{
	public class GsLabel : Label, IGsControlExtensionGrid
	{
		public GsLabel() : this(eFont.Standard, NamedSize.Subtitle) { }

		public GsLabel(NamedSize FontSize = NamedSize.Subtitle) : this(eFont.Standard, FontSize) { }

		public GsLabel(eFont Font = eFont.Standard, NamedSize FontSize = NamedSize.Subtitle)
		{
			SetFont(Font, FontSize);
			// Every label starts disabled; callers that need it enabled must set IsEnabled
			// themselves after construction.
			IsEnabled = false;
			SetColor();
		}

		public static GsLabel ÜberschriftErstellen(string Überschrift)
		{
			GsLabel Label = new GsLabel();
			// The heading is always white, whatever SetColor chose for the current theme.
			Label.TextColor = Color.FromHex("#ffffff");
			Label.FontFamily = GsControls.GetFontFamily(eFont.StandardMedium);
			// The heading size comes from Device.GetNamedSize directly, not through GsControls as
			// in SetFontSize.
			Label.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label));
			Label.HorizontalOptions = LayoutOptions.CenterAndExpand;
			Label.Text = Überschrift;
			return Label;
		}

		private void SetColor()
		{
			if (Betriebssystem.IstDarkMode())
				TextColor = Color.White;
			else
				TextColor = Color.Black;
		}

		public void SetFontSize(NamedSize FontSize)
		{
			this.FontSize = GsControls.GetNamedSize(FontSize, typeof(Label));
		}

		public void SetFont(eFont Font, NamedSize FontSize = NamedSize.Subtitle)
		{
			this.FontFamily = GsControls.GetFontFamily(Font);
			this.FontSize = GsControls.GetNamedSize(FontSize, typeof(Label));
		}

		public string Text_ThreadSafe
		{
			set
			{
				// The returned task is not awaited, so the setter returns before Text changes, and
				// errors in the update do not reach the caller.
				MainThread.InvokeOnMainThreadAsync(() =>
				{
					this.Text = value;
				});
			}
		}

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
	}
}
