/*
 * Combines a Switch and a GsLabel in a two-column Grid so they work as a labelled check box with
 * bindable Text and IsChecked. Toggling the switch writes IsChecked. The IsChecked change callback
 * then raises Checked_Changed, copies the value back into the switch and calls ChangeVisualState.
 * Text flows one way, into the label. Row, Colum, RowSpan and ColumnSpan read and write the Grid
 * attached properties of the control itself, which place it inside a parent Grid.
 */
using System;
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsCheckBox : Grid, IGsControlExtensionGrid
    {
        /// <summary>
        /// Public, so callers can reach the inner switch; setting its IsToggled goes through the
        /// Toggled handler below and so updates IsChecked as well.
        /// </summary>
        public Switch checkBox;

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

        private GsLabel _lblBezeichnung;

        public GsLabel lblBezeichnung { get { return _lblBezeichnung; } }

        /// <summary>
        /// Raised from the IsChecked change callback, so it fires for changes made by the switch,
        /// by code or by a binding; the sender is always this control.
        /// </summary>
        public event EventHandler<ToggledEventArgs> Checked_Changed;

        #region Properties

        public GsCheckBox() : this(eFont.Standard, NamedSize.Subtitle)
        { }

        public GsCheckBox(NamedSize FontSize = NamedSize.Subtitle) : this(eFont.Standard, FontSize)
        { }

        /// <summary>
        /// The two shorter constructors chain here, supplying eFont.Standard and NamedSize.Subtitle
        /// as defaults.
        /// </summary>
        public GsCheckBox(eFont Font = eFont.Standard, NamedSize FontSize = NamedSize.Subtitle) : base()
        {
            checkBox = new Switch();
            // Every change is routed through IsChecked, so the bindable property is the one place
            // where changes are handled. When the callback then sets IsToggled to the value it
            // already has, the switch does not raise Toggled again, so the two do not loop.
            checkBox.Toggled += (s, e) =>
            {
                IsChecked = checkBox.IsToggled;
            };

            checkBox.VerticalOptions = LayoutOptions.Center;

            _lblBezeichnung = new GsLabel(Font, FontSize)
            {
                TextColor = Color.Black,
            };

            // Column 0 is a fixed 50 units wide and holds the switch; column 1 keeps the default
            // star width and gives the rest of the row to the label.
            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(50, GridUnitType.Absolute),
            });

            ColumnDefinitions.Add(new ColumnDefinition()
            {
            });

            Children.Add(checkBox);
            Children.Add(_lblBezeichnung);

            // The switch stays in column 0 by default, so only the label needs moving.
            Grid.SetColumn(_lblBezeichnung, 1);
        }

        public void SetFontSize(NamedSize FontSize)
        {
            _lblBezeichnung.SetFontSize(FontSize);
        }

        #endregion Properties

        /// <summary>
        /// This event handler is called when the CheckBox is Checked/Unchecked
        /// </summary>
        private void CheckBox_Toggled(object sender, ToggledEventArgs e)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (Checked_Changed != null) Checked_Changed(this, e);
        }

        #region BindableProperty definition

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text),
           typeof(string), typeof(GsCheckBox), defaultValue: null,
           defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
           {
               if (oldValue != newValue)
               {
                   var control = (GsCheckBox)bindable;
                   // Text is only copied into the label, so editing the label directly does not
                   // update Text.
                   control._lblBezeichnung.Text = (string)newValue;
               }
           });

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked),
            typeof(bool), typeof(GsCheckBox), defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Subscribers are told first and the switch is synced after them, so a handler
                // that reads checkBox.IsToggled during a change made from code may still see the
                // old value.
                if (oldValue != newValue)
                {
                    ((GsCheckBox)bindable).CheckBox_Toggled(bindable, new ToggledEventArgs((bool)newValue));
                    ((GsCheckBox)bindable).checkBox.IsToggled = (bool)newValue;
                    ((GsCheckBox)bindable).ChangeVisualState();
                }
            });

        #endregion BindableProperty definition

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }
}
