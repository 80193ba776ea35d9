/*
 * Runs the live line-staking ("Achs-Absteckung") tool on the map. The constructor builds a bottom
 * grid with a measure button and point-number, symbol-code and remark buttons, all bound to the
 * current calculation step. The top control shows the live foot point. Assigning Skizze subscribes
 * to the sketch's LotfußpunktChanged event and switches its staking mode on, and each change
 * restarts the top control. Sichtbar shows or hides both panels, and hiding also detaches the
 * sketch and stops the live display. The instance registers itself among the map's tool drawings,
 * so Zeichnen draws the sketch's staking graphics while visible, and Dispose unregisters it.
 */
using NorbeTiaLT.Controls;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Klassen.Converter;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung;
using System;
using System.Collections.Generic;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Formular.Symbolcode;
using NorbeTiaLT.Mathe;
using IXRITRA.Logging;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using static NorbeTiaLT.Klassen.Konstanten;
using NorbeTia.Datenbank;
using NorbeTia.Datenbank.Projekt;
using Serilog;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Linien
{
    public class GrafikBasisWerkzeugLiveLinienAbsteckung : GrafikBasis, IDisposable, IAktivKartenWerkzeug
    {
        public bool DebugTool => false;
        /// <summary>
        /// Points to the most recently constructed instance, because the constructor overwrites it
        /// each time.
        /// </summary>
        public static GrafikBasisWerkzeugLiveLinienAbsteckung Current { get; set; }

        /// <summary>
        /// Forwards to BottomControl, so the "Werte.P1", "Werte.SY" and "Werte.BEM" bindings on the
        /// child buttons resolve against whatever object is assigned here.
        /// </summary>
        public object BindingContext
        {
            get
            {
                return BottomControl.BindingContext;
            }

            set 
            {
                BottomControl.BindingContext = value;
            }
        }

        readonly ControlPopupPunktnummerWählen ctrlPnrPopUp;

        /// <summary>
        /// Precondition for every button handler: BindingContext must be a Berechnungsschritt, or
        /// the cast throws. While it is unset, this returns null and the handlers fail when they
        /// read Werte.
        /// </summary>
        public Berechnungsschritt NächsterBerechnungsschritt
        {
            get
            {
                return (Berechnungsschritt)BottomControl.BindingContext;
            }
        }
        
        public Xamarin.Forms.View TopControl { get; set; }

        /// <summary>
        /// The constructor casts this view to Grid to add rows, columns and children, so it must
        /// stay a Grid.
        /// </summary>
        public Xamarin.Forms.View BottomControl { get; set; } = new Xamarin.Forms.Grid();

        /// <summary>
        /// Zeigt den Punkt unter Skizzenauswahl an und 
        /// </summary>
        private StackLiveAbsteckungRichtungLinien ctrlLiveLotfußpunkt = new StackLiveAbsteckungRichtungLinien();

        public GsMobileImageButtonMessungStart btnMessen;
        GsMobileButton btnPunktnummer;
        GsMobileButton btnSY;
        GsMobileButton btnBemerkung;
        public GsMobileImageButton btnLinienTauschen;

        ILogger Log = App.Log.ForContext<GrafikBasisWerkzeugLiveLinienAbsteckung>();


        public GrafikBasisWerkzeugLiveLinienAbsteckung()
            : base()
        {

            Current = this;
            // Registration in WerkzeugZeichnungen is what makes the map call Zeichnen. Dispose
            // removes the same reference again.
            Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Add((GrafikBasis)this);

            // The point-number popup is kept in a field because BtnPunktnummer_Clicked reuses it.
            // It is also placed inside the bottom grid below.
            ctrlPnrPopUp = new ControlPopupPunktnummerWählen(5, 5);
            // TopControl must be assigned before the final Sichtbar = false, because that setter
            // writes TopControl.IsVisible.
            TopControl = ctrlLiveLotfußpunkt;

            // Controls Punktnummer, SY und Bemerkung

            btnPunktnummer = new GsMobileButton
            {
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "1000\nPNR",
                TextColor = Farben.TextFarbeHell
            };
            // Each button's literal Text is only a placeholder. The one-way binding replaces it
            // with the converted step value once a context is set.
            btnPunktnummer.SetBinding(GsMobileButton.TextProperty, new Binding("Werte.P1", BindingMode.OneWay, new TextTextKonverterKartenMessung(), ""));

            btnSY = new GsMobileButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "4-Kanaldeckel\nSY",
                TextColor = Farben.TextFarbeHell
            };
            btnSY.SetBinding(GsMobileButton.TextProperty, new Binding("Werte.SY", BindingMode.OneWay, new SYKonverter(), ""));

            btnBemerkung = new GsMobileButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Größen.KleinerButton,
                Padding = 0,
                Text = "<leer>\nBemerkung",
                TextColor = Farben.TextFarbeHell
            };
            btnBemerkung.SetBinding(GsMobileButton.TextProperty, new Binding("Werte.BEM", BindingMode.OneWay, new TextTextKonverterKartenMessung(), ""));


            // Messen

            btnMessen = new GsMobileImageButtonMessungStart
            {
                CornerRadius = 38,
                Padding = 15,
                BackgroundColor = Farben.Rot
            };

            btnMessen.Clicked += BtnMessen_Clicked;
            btnPunktnummer.Clicked += BtnPunktnummer_Clicked;
            btnSY.Clicked += btnSy_Clicked;
            btnBemerkung.Clicked += BtnBemerkung_Clicked;

            ((Xamarin.Forms.Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            ((Xamarin.Forms.Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            ((Xamarin.Forms.Grid)BottomControl).ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            ((Xamarin.Forms.Grid)BottomControl).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            ((Xamarin.Forms.Grid)BottomControl).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            ((Xamarin.Forms.Grid)BottomControl).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            ((Xamarin.Forms.Grid)BottomControl).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            ((Xamarin.Forms.Grid)BottomControl).Children.Add(ctrlPnrPopUp);

            // The grid has three star columns in a 3:8:2 ratio and four auto rows. Row 0 holds the
            // measure button across all columns. Rows 1 to 3 put a label in column 0 and a button
            // spanning columns 1 and 2. The popup was added without a position, so it sits in cell
            // 0,0.
            BottomControl.Margin = new Thickness(10, 5, 10, 0);
            btnMessen.HeightRequest = Größen.GroßerButton;
            // Half the final height makes the button round, replacing the radius of 38 given in
            // the initializer.
            btnMessen.CornerRadius = Größen.GroßerButton / 2;
            ((Xamarin.Forms.Grid)BottomControl).Children.Add(btnMessen, 0, 0);
            Xamarin.Forms.Grid.SetColumnSpan(btnMessen, 3);

            ((Xamarin.Forms.Grid)BottomControl).Children.Add(new GsMobileLiteLabel("PNR", NamedSize.Medium), 0, 1);
            ((Xamarin.Forms.Grid)BottomControl).Children.Add(btnPunktnummer, 1, 1);
            Xamarin.Forms.Grid.SetColumnSpan(btnPunktnummer, 2);

            ((Xamarin.Forms.Grid)BottomControl).Children.Add(new GsMobileLiteLabel("SY", NamedSize.Medium), 0, 2);
            ((Xamarin.Forms.Grid)BottomControl).Children.Add(btnSY, 1, 2);
            Xamarin.Forms.Grid.SetColumnSpan(btnSY, 2);

            ((Xamarin.Forms.Grid)BottomControl).Children.Add(new GsMobileLiteLabel("BEM", NamedSize.Medium), 0, 3);
            ((Xamarin.Forms.Grid)BottomControl).Children.Add(btnBemerkung, 1, 3);
            Xamarin.Forms.Grid.SetColumnSpan(btnBemerkung, 2);

            // This runs the setter. It hides both panels, skips the sketch because none is
            // assigned yet, and stops the live control.
            Sichtbar = false;
        }

        /// <summary>
        /// Runs the dialog fire-and-forget on the JoinableTaskFactory. A new code is written only
        /// when it differs from the current one. For example, re-selecting the same code leaves
        /// both SY and the remark untouched. A real change may also clear BEM, depending on the
        /// local setting.
        /// </summary>
        private void btnSy_Clicked(object sender, EventArgs e)
        {
            _ = JoinableTaskFactory.RunAsync(async () =>
            {
                Log.TraceStart();

                string sy = await formularSymbolcodeAuswahl.StartAsync();

                if (sy != NächsterBerechnungsschritt.Werte.SY)
                {
                    NächsterBerechnungsschritt.Werte.SY = sy;
                    Log.Debug("Symbolcode: " + NächsterBerechnungsschritt.Werte.SY);

                    if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.BemerkungNachSyWechselLeeren)
                    {
                        NächsterBerechnungsschritt.Werte.BEM = string.Empty;
                        Log.Debug("Symbolcode-Bemerkung automatisch geleert");
                    }
                }

                Log.TraceStop();
            });
        }


        private void BtnBemerkung_Clicked(object sender, EventArgs e)
        {
            _ = JoinableTaskFactory.RunAsync(async () =>
            {
                Log.TraceStart();

                // The dialog opens with the current remark as its starting value.
                DialogResult<string> erg = await Projektmanager.BemerkungWählen.StartAsync(NächsterBerechnungsschritt.Werte.BEM);
                // Ergebnis and Manuell both take the returned text, and it is written only if it
                // differs. Leeren clears the remark. Any other action leaves BEM as it was, and it
                // is still logged.
                switch (erg.Aktion)
                {
                    case eDialogAction.Ergebnis:
                    case eDialogAction.Manuell:
                        if (NächsterBerechnungsschritt.Werte.BEM != erg.Value)
                            NächsterBerechnungsschritt.Werte.BEM = erg.Value;
                        break;
                    case eDialogAction.Leeren:
                        NächsterBerechnungsschritt.Werte.BEM = string.Empty;
                        break;
                }

                Log.Debug("Bemerkung: " + NächsterBerechnungsschritt.Werte.BEM);

                Log.TraceStop();
            });
        }

        /// <summary>
        /// Only the Ergebnis outcome is applied. It copies the chosen number and its object type
        /// into the step and flags the step Dirty. Any other outcome changes nothing.
        /// </summary>
        private async void BtnPunktnummer_Clicked(object sender, System.EventArgs e)
        {
            DialogResult<Punktnummer> erg = await ctrlPnrPopUp.ShowAsync(NächsterBerechnungsschritt);

            if (erg.Aktion == eDialogAction.Ergebnis)
            {
                NächsterBerechnungsschritt.Werte.P1 = erg.Value.Pnr;
                NächsterBerechnungsschritt.Werte.OA = erg.Value.ObjektArt;
                NächsterBerechnungsschritt.Dirty = true;
                Log.Debug("P1: {nr}", NächsterBerechnungsschritt.Werte.P1);
            }
        }


        /// <summary>
        /// Starts a measurement for the step currently bound to the panel, so it uses the P1, SY
        /// and BEM chosen through the buttons above.
        /// </summary>
        private async void BtnMessen_Clicked(object sender, System.EventArgs e)
        {
            await JoinableTaskFactory.RunAsync(async () =>
            {
                await Projektmanager.Instanz.MessungStartenAsync(NächsterBerechnungsschritt);
            });
        }

        GrafikBasisLinienSkizze _Skizze;
        /// <summary>
        /// Before attaching the new sketch, the setter turns staking off on the previous one and
        /// unsubscribes from it, so only one sketch feeds the live control. The value must not be
        /// null, since the setter subscribes to it right away.
        /// </summary>
        public GrafikBasisLinienSkizze Skizze
        {
            get { return _Skizze; }
            set
            {
                if (_Skizze != null)
                {
                    _Skizze.Absteckung = false;
                    _Skizze.LotfußpunktChanged -= Skizze_AbsteckpunktChanged;
                };
                _Skizze = value;
                _Skizze.LotfußpunktChanged += Skizze_AbsteckpunktChanged;
                _Skizze.Absteckung = true;
            }
        }

        bool _Sichtbar = false;
        public bool Sichtbar
        {
            get { return _Sichtbar; }
            // Hiding turns staking off on the sketch and unsubscribes, but keeps the Skizze
            // reference. Showing again only sets the title and repaints. Live updates resume only
            // after Skizze is assigned again.
            set
            {
                Log.TraceStart();

                BottomControl.IsVisible = value;
                TopControl.IsVisible = value;
                if (value == true)
                {
                    FormularKarte.Current.Title = "Achs-Absteckung";
                    GsTouchCanvasView.Current.InvalidateSurface();
                }
                else
                {
                    if (Skizze != null)
                    {
                        Skizze.LotfußpunktChanged -= Skizze_AbsteckpunktChanged;
                        Skizze.Absteckung = false;
                    }
                    ctrlLiveLotfußpunkt.Stop();
                }

                _Sichtbar = value;
            }
        }

        /// <summary>
        /// The event's point is not passed on. Start receives the whole sketch on every change.
        /// </summary>
        private void Skizze_AbsteckpunktChanged(object sender, Mathe.Punkt Absteckpunkt)
        {
            ctrlLiveLotfußpunkt.Start(Skizze);
        }

        #region IDisposable Support

        public void Dispose()
        {
            // Removes this tool from the map's drawing list when that list exists. The static
            // Current reference is left as it is.
            if (Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen != null)
                Projektmanager.Instanz.GrafikAnzeige.WerkzeugZeichnungen.Remove(this);
        }

        #endregion

        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            // While visible, Skizze must already be assigned, because drawing is delegated to it
            // without a null check.
            if (Sichtbar)
            {
                Log.TraceStart();

                Skizze.Absteckung_Zeichen(Zeichenfläche);
            }

        }

    }

}
