/*
 * Shows a colored frame with a fix text for a calculation step. It is green when the step's epoch
 * count is above zero and red otherwise. The frame is visible only when its binding context is a
 * `Berechnungsschritt`. It then subscribes to that step's value object and refreshes whenever the
 * GNSS date or epoch count changes.
 */
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class ctrlFixInfo : Frame
    {

        GsLabel lblFixInfo =new GsLabel {TextColor=Farben.TextFarbeHell, Text="FIX",  VerticalOptions=LayoutOptions.Center, FontSize=Device.GetNamedSize(NamedSize.Medium, typeof(Label)), HorizontalOptions=LayoutOptions.Center };

        public ctrlFixInfo()
        {
            CornerRadius = Größen.CornerRadius;
            Padding = 0;
            BackgroundColor = Farben.Grün;
            Content = lblFixInfo;

            // The binding fills the text from `FIXText`, and `DoUpdate` also sets it directly,
            // because the color has to follow the values too.
            lblFixInfo.SetBinding(Label.TextProperty, new Binding("FIXText", BindingMode.OneWay));
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
              
                // Matches the exact type only, so a subclass of `Berechnungsschritt` hides the
                // frame.
                if (BindingContext.GetType() == typeof(NorbeTia.Datenbank.Projekt.Berechnungsschritt))
                {
                    IsVisible = true;
                    (((NorbeTia.Datenbank.Projekt.Berechnungsschritt)BindingContext).Werte).PropertyChanged += Werte_PropertyChanged; ;
                    DoUpdate();

                }
                else
                {
                    IsVisible = false;
                }
            }
        }

        private void Werte_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these two property names trigger a refresh.
            if (e.PropertyName == "GNSS_DAT" || e.PropertyName == "GNSS_ANZEP")
            {
                DoUpdate();
            }
        }

        public void DoUpdate()
        {
            if (BindingContext != null)
            {
                // Casts without a type check, so calling this with another kind of binding context
                // would throw.
                if (((NorbeTia.Datenbank.Projekt.Berechnungsschritt)BindingContext).Werte.GNSS_ANZEP > 0)
                    BackgroundColor = Farben.Grün;
                else
                    BackgroundColor = Farben.Rot;

                lblFixInfo.Text = ((NorbeTia.Datenbank.Projekt.Berechnungsschritt)BindingContext).FIXText;
            }
        }
    }
}
