/*
 * Sets a measuring button's icon and caption from the GNSS antenna and the settings. If
 * GNSSAntenne is set, reports HatImu and ImuVerwenden is on, it shows the Schrägmessung icon; in
 * every other case it shows the Plus icon. The caption is always the prefix followed by "messen".
 * The button refreshes when ImuVerwenden changes and takes the status bar colour as its
 * background. Every UI change is queued onto the main thread, so updates raised by event handlers
 * reach the controls there.
 */
using DevExpress.XamarinForms.Editors;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class GsMobileImageButtonMessungStart : GsMobileImageButton
    {
        /// <summary>
        /// Only btnMessenBeschreiben reads this. A value set in an object initializer is applied
        /// after the constructor has already drawn the button, so it first shows at the next
        /// ImuVerwenden change.
        /// </summary>
        public string Präfix { get; set; } = null;

        /// <summary>
        /// Hides the base Text, and nothing here reads it. The visible caption is written through
        /// the SimpleButton cast.
        /// </summary>
        public new string Text { get; set; }

        public GsMobileImageButtonMessungStart() : 
            base(null)
        {
            Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.PropertyChanged += GNSS_PropertyChanged;
            App.Instance.OnStatusbarColorChanged += Instance_OnStatusbarColorChanged;
            btnMessenBeschreiben();
        }

        private void Instance_OnStatusbarColorChanged(object sender, Color e)
        {
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                BackgroundColor = e;
            });
        }

        private void GNSS_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.ImuVerwenden))
            {
                btnMessenBeschreiben();
            }
        }

        private void btnMessenBeschreiben()
        {
            var präfix = Präfix;
            // Only a prefix that is not blank gets a separating space: "Punkt" gives "Punkt
            // messen", and null gives "messen".
            if (!string.IsNullOrWhiteSpace(präfix)) präfix += " ";

            // ImuVerwenden is checked only when GNSSAntenne is set and HatImu is true.
            if (App.Instance.GNSSAntenne != null && App.Instance.GNSSAntenne.HatImu)
            {
                if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.ImuVerwenden)
                {
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Icon = Icons.Schrägmessung.Hell;
                        ((SimpleButton)this).Text = $"{präfix}messen";
                    });
                }
                else
                {
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Icon = Icons.Plus.Hell;
                        ((SimpleButton)this).Text = $"{präfix}messen";
                    });
                }
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Icon = Icons.Plus.Hell;
                    ((SimpleButton)this).Text = $"{präfix}messen";
                });
            }
        }
    }
}
