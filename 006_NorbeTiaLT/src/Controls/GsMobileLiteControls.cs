/*
 * Provides app-styled Xamarin.Forms and DevExpress controls whose constructors apply shared
 * colours, fonts and spacing from Farben, Größen and GsControls. GsTableView is a scrolling list
 * that stacks entries vertically in the order its Add methods are called. Each check entry or
 * combo is its own Grid, ending in a one-unit separator row. AddCheckEintragintern builds the
 * check entries: it lays out the title, an optional description and the switch, then returns the
 * switch so the public overloads can attach a binding or a callback.
 */
using DevExpress.XamarinForms.Editors;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using Microsoft.VisualStudio.Threading;
using System;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;
using GsButton = DevExpress.XamarinForms.Editors.SimpleButton;

namespace NorbeTiaLT.Controls
{
    public class GsMobileLiteFrame : Frame
	{
		public GsMobileLiteFrame()
		{
			// Corners are rounded by 5 units and there is no inner padding, so content reaches the
			// frame edge.
			CornerRadius = 5;
			Padding = 0;
		}
	}

	public class GsMobileLiteLabel : IXRITRA.XF.Controls.GsLabel
	{
		/// <summary>
		/// Shared setup for both constructors: light text, vertical centring, a font size taken
		/// from the named size, and Größen.Spacing margins on the left and right only.
		/// </summary>
		private void Init(NamedSize namedSize = NamedSize.Medium)
		{
			TextColor = Farben.TextFarbeHell;
			VerticalOptions = LayoutOptions.Center;
			FontSize = Device.GetNamedSize(namedSize, typeof(Label));
			Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0);
		}

		public GsMobileLiteLabel(NamedSize namedSize = NamedSize.Medium)
		{
			Init(namedSize);
		}

		/// <summary>
		/// The parameter Text shadows the property, so the assignment needs this.Text. Styling runs
		/// first and the text is set afterwards.
		/// </summary>
		public GsMobileLiteLabel(string Text, NamedSize namedSize = NamedSize.Medium) : base()
		{
			Init(namedSize);

			this.Text = Text;
		}
	}

	public class GsMobileLitePage : IXRITRA.XF.Controls.GsStandardContentPage
	{
		public GsMobileLitePage() : base()
		{
			this.BackgroundColor = Farben.FensterHintergrundfarbe;
		}

		/// <summary>
		/// Verwende einheitlich den JoinableTaskFactory.
		/// </summary>
		public JoinableTaskFactory JoinableTaskFactory => Konstanten.JoinableTaskFactory;
	}

	public class GsMobileLiteTabPage : TabbedPage
	{
		public GsMobileLiteTabPage() : base()
		{
			this.BackgroundColor = Farben.FensterHintergrundfarbe;
		}
	}

	public class GsMobileLiteTextEditor : IXRITRA.XF.Controls.GsTextEditor
	{
		public GsMobileLiteTextEditor() : base()
		{
			this.Text = string.Empty;
			this.BackgroundColor = Farben.ControlHintergrundfarbe2;
			TextColor = Farben.TextFarbeHell;
			PlaceholderColor = Farben.TextFarbeHell;
			FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Editor));
		}
	}

	public class GsMobileLiteNumericEdit : NumericEdit
	{
		public GsMobileLiteNumericEdit() : base()
		{
			// default(decimal) is 0, so the editor starts by showing 0.
			decimal defValue = default;
			this.Value = defValue;

			BackgroundColor = Farben.ControlHintergrundfarbe2;
			TextColor = Farben.TextFarbeHell;
			AffixColor = Farben.TextFarbeHell;
			PlaceholderColor = Farben.TextFarbeHell;
			TextFontFamily = IXRITRA.XF.Controls.GsControls.StandardSchrift;
			AffixFontFamily = IXRITRA.XF.Controls.GsControls.StandardSchrift;
			TextFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Editor));
		}
	}

	public class GsMobileLiteTextEdit : TextEdit
	{
		public GsMobileLiteTextEdit() : base()
		{
			BackgroundColor = Farben.ControlHintergrundfarbe2;
			TextColor = Farben.TextFarbeHell;
			AffixColor = Farben.TextFarbeHell;
			BorderColor = Farben.TextFarbeHell;
			FocusedBorderColor = Farben.TextFarbeHell;
			PlaceholderColor = Farben.TextFarbeHell;
			TextFontFamily = IXRITRA.XF.Controls.GsControls.StandardSchrift;
			AffixFontFamily = IXRITRA.XF.Controls.GsControls.StandardSchrift;
			TextFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Editor));

			LabelColor = Farben.TextFarbeHell;
			ClearIconColor = Farben.TextFarbeHell;
			FocusedLabelColor = Farben.TextFarbeHell;
		}
	}
    public class GsTableView : ScrollView
    {
        /// <summary>
        /// The single vertical container that holds every entry; the constructor makes it the
        /// ScrollView's Content.
        /// </summary>
        StackLayout stackLayout = new StackLayout();

        public GsTableView() : base()
        {
            stackLayout.Margin = new Thickness(20, 10, 20, 0);
            Content = stackLayout;
        }

        public void AddÜberschrift(string überschrift)
        {
            var lblÜberschrift = IXRITRA.XF.Controls.GsLabel.ÜberschriftErstellen(überschrift);
            // Headings get 10 units above and below to separate them from the surrounding entries.
            lblÜberschrift.Margin = new Thickness(0, 10, 0, 10);
            stackLayout.Children.Add(lblÜberschrift);
        }

        public void AddTexteintrag(string textEintrag)
        {
            var lbl = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.Regular, NamedSize.Medium)
            {
                Text = textEintrag,
                TextColor = Farben.TextFarbeHell
            };

            stackLayout.Children.Add(lbl);
        }

        /// <summary>
        /// Fügt einen Checkeintrag hinzu, der mit einem Binding an ein Property gebunden wird
        /// </summary>
        /// <param name="überschrift"></param>
        /// <param name="beschreibung"></param>
        /// <param name="toggleBinding"></param>
        public void AddCheckEintrag(string überschrift, string beschreibung, Binding toggleBinding)
        {
            var view = AddCheckEintragintern(überschrift, beschreibung, new IXRITRA.XF.Controls.GsSwitch());

            // The helper returns the same GsSwitch it was given, so this test always succeeds. The
            // binding then drives IsToggled according to the Binding's mode.
            if (view is IXRITRA.XF.Controls.GsSwitch swEintrag)
            {
                swEintrag.SetBinding(Switch.IsToggledProperty, toggleBinding);
            }
        }
        /// <summary>
        /// Fügt einen Checkeintrag hinzu, der einfach eine Aktion ausführt
        /// </summary>
        /// <param name="überschrift"></param>
        /// <param name="beschreibung"></param>
        /// <param name="toggleAction"></param>
        /// <param name="initialValue"></param>
        public void AddCheckEintrag(string überschrift, string beschreibung, bool initialValue, Action<bool> toggleAction)
        {
            var wahl = (IXRITRA.XF.Controls.GsSwitch)AddCheckEintragintern(überschrift, beschreibung, new IXRITRA.XF.Controls.GsSwitch());
            if (wahl is IXRITRA.XF.Controls.GsSwitch)
            {
                // IsToggled is set before the Toggled handler is attached, so the initial value
                // does not invoke toggleAction.
                wahl.IsToggled = initialValue;
                wahl.Toggled += (s, e) =>
                {
                    // If toggleAction is null, the switch only changes its display. Otherwise each
                    // change passes the current IsToggled state to the callback.
                    if (toggleAction != null)
                        toggleAction(wahl.IsToggled);
                };
            }
        }

        /// <summary>
        /// Fügt eine Auswahl hinzu, deren Wert über eine Liste gewählt wird
        /// </summary>
        /// <param name="überschrift"></param>
        /// <param name="initialValue"></param>
        /// <param name="items"></param>
        /// <param name="wahlChanged"></param>
        public void AddCombo(string überschrift, string initialValue, string[] items, Action<string> wahlChanged)
        {
            var buttonWahl = new GsMobileButton();
            buttonWahl.Text = initialValue;
            buttonWahl.VerticalOptions = LayoutOptions.Center;
            buttonWahl.HorizontalOptions = LayoutOptions.FillAndExpand;

            // One column with three rows: the title in row 0, the choice button in row 1 and a
            // one-unit separator in row 2.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid.Children.Add(new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.Regular, NamedSize.Medium)
            {
                Text = überschrift,
                TextColor = Farben.TextFarbeHell
            }, 0, 0);

            grid.Children.Add(buttonWahl, 0, 1);

            var line = new IXRITRA.XF.Controls.GsLabel
            {
                BackgroundColor = Farben.ControlHintergrundfarbe2,
                HeightRequest = 1
            };
            grid.Children.Add(line, 0, 2);

            stackLayout.Children.Add(grid);

            buttonWahl.Clicked += async (sender, e) =>
            {
                // Shows the items as an action sheet on the current Shell page, with Abbruch as
                // the cancel button. The handler waits here until the sheet closes.
                var erg = await Xamarin.Forms.Shell.Current.CurrentPage.DisplayActionSheet(überschrift, "Abbruch", null, items);
                // A dismissed sheet returns null and the cancel button returns "Abbruch"; in both
                // cases the button text and the callback are left alone. An item whose text is
                // "Abbruch" is treated the same way.
                if (erg != null && erg != "Abbruch")
                {
                    // The caption is updated before wahlChanged runs, so the new choice is already
                    // displayed when the callback executes.
                    buttonWahl.Text = erg;
                    if (wahlChanged != null)
                    {
                        wahlChanged(erg);
                    }
                }
            };
        }

        /// <summary>
        /// Fügt intern einen Checkeintrag Hinzu
        /// </summary>
        /// <param name="überschrift"></param>
        /// <param name="beschreibung"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        private View AddCheckEintragintern(string überschrift, string beschreibung, View view)
        {
            // The row that will hold the separator: 1 without a description, 2 with one.
            int zeile = 1;

            Grid grid = new Grid();
            // The 8:2 star widths give the title 80% of the row and the control 20%.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.Children.Add(new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.Regular, NamedSize.Medium)
            {
                Text = überschrift,
                TextColor = Farben.TextFarbeHell
            }, 0, 0);

            view.HorizontalOptions = LayoutOptions.EndAndExpand;
            grid.Children.Add(view, 1, 0);

            if (!string.IsNullOrWhiteSpace(beschreibung))
            {
                zeile++;
                grid.RowDefinitions.Add(new RowDefinition());
                // The control spans both the title row and the description row so it sits beside
                // both. The description goes into row 1, column 0, in gray.
                Grid.SetRowSpan(view, 2);

                grid.Children.Add(new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.Regular, NamedSize.Medium)
                {
                    Text = beschreibung,
                    TextColor = Color.Gray
                }, 0, 1);
            }

            // This one-unit row is added after the optional description row, so its index always
            // equals zeile. For example, with a description, rows 0 and 1 are auto-sized and the
            // separator lands in row 2, spanning both columns.
            grid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            var line = new IXRITRA.XF.Controls.GsLabel
            {
                BackgroundColor = Farben.ControlHintergrundfarbe2,
                HeightRequest = 1
            };
            grid.Children.Add(line, 0, zeile);
            Grid.SetColumnSpan(line, 2);

            stackLayout.Children.Add(grid);

            // Returns the caller's own view so it can be bound or wired up after it has been
            // placed.
            return view;
        }
    }
}
