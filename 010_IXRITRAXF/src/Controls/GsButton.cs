/*
 * Button controls with grid placement helpers, font setup through GsControls and long-press
 * detection. GsButton intercepts the IButtonController calls: SendPressed records the time,
 * SendReleased compares the held duration with a 500 ms threshold, and SendClicked then runs
 * either LongPressCommand or the normal Clicked path. GsButtonLongPress is a preset subclass. The
 * two floating action button types size themselves by screen width and get proportional layout
 * bounds covering their whole AbsoluteLayout.
 */
using System;
using Xamarin.Forms;

using IXRITRA.XF.Funktionen;

namespace IXRITRA.XF.Controls
{
	public class GsButtonLongPress : GsButton
	{
		public GsButtonLongPress() : this(eFont.Standard, NamedSize.Subtitle) { }

		public GsButtonLongPress(NamedSize FontSize = NamedSize.Subtitle) : this(eFont.Standard, FontSize) { }

		/// <summary>
		/// The implicit base call runs GsButton's parameterless constructor, which already applies
		/// the standard font and black text, so SetFont here overrides that with the requested
		/// font.
		/// </summary>
		public GsButtonLongPress(eFont Font = eFont.Standard, NamedSize FontSize = NamedSize.Subtitle)
		{
			TextColor = Color.Black;
			SetFont(Font, FontSize);
		}
	}

	public class GsFloatingActionButtonExtended : GsButton
	{
		public GsFloatingActionButtonExtended(ImageSource Source, string Text, Color TextColor, Color BackgroundColor, Color BorderColor)
		{
			this.ImageSource = Source;
			this.Text = Text;
			this.TextColor = TextColor;

			this.Visual = VisualMarker.Material;
			this.VerticalOptions = LayoutOptions.End;
			this.Margin = new Thickness(0, 0, 16, 16);
			this.BorderWidth = 1;
			this.BorderColor = BorderColor;
			this.BackgroundColor = BackgroundColor;
			this.HorizontalOptions = LayoutOptions.End;

			this.VerticalOptions = LayoutOptions.End;
			// MainDisplayInfo.Width is in physical pixels; above 460 the button is 56 units high
			// with padding 16, otherwise 40 with padding 8.
			if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width > 460)
			{
				this.HeightRequest = 56;
				this.Padding = new Thickness(16);
			}
			else
			{
				this.HeightRequest = 40;
				this.Padding = new Thickness(8);
			}
			// Half the height gives fully rounded ends: 56 gives radius 28, 40 gives radius 20.
			this.CornerRadius = (int)this.HeightRequest / 2;

			AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
		}
	}

	public class GsFloatingActionButton : ImageButton
	{
		public GsFloatingActionButton(ImageSource Source, Color BackgroundColor, Color BorderColor)
		{
			this.Source = Source;

			this.Visual = VisualMarker.Material;
			this.VerticalOptions = LayoutOptions.End;
			this.Margin = new Thickness(0, 0, 16, 16);
			this.BorderWidth = 1;
			this.BorderColor = BorderColor;
			this.BackgroundColor = BackgroundColor;
			this.HorizontalOptions = LayoutOptions.End;

			this.VerticalOptions = LayoutOptions.End;
			if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width > 460)
			{
				this.WidthRequest = 56;
				this.HeightRequest = 56;
				this.Padding = new Thickness(16);
			}
			else
			{
				this.WidthRequest = 40;
				this.HeightRequest = 40;
				this.Padding = new Thickness(8);
			}
			// Width and height are equal, so half the width makes the button a circle (radius 28
			// or 20).
			this.CornerRadius = (int)this.WidthRequest / 2;

			AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
		}
	}

	public class GsButton : Button, IGsControlExtensionGrid, IButtonController
	{
		/// <summary>
		/// These four properties read and write the Grid attached properties, so they only take
		/// effect while the button is a child of a Grid.
		/// </summary>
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
		/// Runs with a null parameter, and only when CanExecute(null) returns true.
		/// </summary>
		public Command LongPressCommand { get; set; }

		// A press held this long runs LongPressCommand instead of Clicked when the finger is lifted.
		static readonly TimeSpan LongPressDauer = TimeSpan.FromMilliseconds(500);
		/// <summary>
		/// MaxValue means not pressed; a release without a preceding press gives a negative
		/// duration and so never counts as a long press.
		/// </summary>
		DateTime _gedrücktSeit = DateTime.MaxValue;
		bool _langGedrückt;

		void IButtonController.SendPressed()
		{
			_gedrücktSeit = DateTime.Now;
			SendPressed();
		}

		void IButtonController.SendReleased()
		{
			// Example: pressed at 12:00:00.000 and released at 12:00:00.600 gives 600 ms, which is
			// at least 500 ms, so the flag is set.
			_langGedrückt = DateTime.Now - _gedrücktSeit >= LongPressDauer;
			_gedrücktSeit = DateTime.MaxValue;
			SendReleased();
		}

		void IButtonController.SendClicked()
		{
			// If LongPressCommand is null, a long press falls through to the normal Clicked event.
			// The flag is cleared only here, but the next release overwrites it anyway.
			if (_langGedrückt && LongPressCommand != null)
			{
				_langGedrückt = false;
				if (LongPressCommand.CanExecute(null)) LongPressCommand.Execute(null);
			}
			else
				SendClicked();
		}

		public GsButton() : this(eFont.Standard, NamedSize.Subtitle) { }

		public GsButton(NamedSize FontSize = NamedSize.Subtitle) : this(eFont.Standard, FontSize) { }

		public GsButton(eFont Font = eFont.Standard, NamedSize FontSize = NamedSize.Subtitle)
		{
			TextColor = Color.Black;
			SetFont(Font, FontSize);
		}

		public void SetFontSize(NamedSize FontSize)
		{
			this.FontSize = GsControls.GetNamedSize(FontSize, typeof(Button));
		}

		public void SetFont(eFont Font, NamedSize FontSize)
		{
			this.FontFamily = GsControls.GetFontFamily(Font);
			this.FontSize = GsControls.GetNamedSize(FontSize, typeof(Button));
		}
	}
}
