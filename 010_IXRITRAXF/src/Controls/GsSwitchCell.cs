using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
	/// <summary>
	/// Table cell with a text in the library font and a Switch at the end of the row.
	/// </summary>
	public class GsSwitchCell : ViewCell
	{
		private readonly Label _lblText;

		public Switch Switch { get; }

		public string Text
		{
			get { return _lblText.Text; }
			set { _lblText.Text = value; }
		}

		public Color TextColor
		{
			get { return _lblText.TextColor; }
			set { _lblText.TextColor = value; }
		}

		public bool IsToggled
		{
			get { return Switch.IsToggled; }
			set { Switch.IsToggled = value; }
		}

		public GsSwitchCell()
		{
			_lblText = new Label()
			{
				FontFamily = GsControls.GetFontFamily(eFont.Standard),
				VerticalOptions = LayoutOptions.Center,
			};
			Switch = new Switch() { VerticalOptions = LayoutOptions.Center };

			Grid grid = new Grid() { Padding = new Thickness(16, 0) };
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
			grid.Children.Add(_lblText, 0, 0);
			grid.Children.Add(Switch, 1, 0);
			View = grid;
		}
	}
}
