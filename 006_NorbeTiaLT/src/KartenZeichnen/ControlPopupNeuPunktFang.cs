/*
 * Shows a popup card for a point picked on the map and lets the user review, edit, save, discard
 * or stake out that point. The BindingContext decides the mode. A Berechnungsschritt (a measured
 * step) gets the full editor, while a Punkt (an existing point) gets a read-only view whose
 * remaining action is staking out. Changes to point number, symbol code, remark and antenna height
 * go into a PointEditor kept by PointEditorManager under the step's ID, so they survive the popup
 * being closed while a sub-dialog runs. The Set methods draw edited values with a dirty marker and
 * fall back to the stored values; saving copies the edits into the step and into FormularKarte's
 * next step, drops the editor entry and upserts the step.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Formular;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Klassen.PointEditorManager;
using IXRITRA.Logging;
using Microsoft.VisualStudio.Threading;
using Serilog;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Command = Xamarin.Forms.Command;
using ConstGP = NorbeTiaLT.Klassen.Konstanten;
using Grid = Xamarin.Forms.Grid;
using Keyboard = Xamarin.Forms.Keyboard;
using LayoutOptions = Xamarin.Forms.LayoutOptions;
using Size = Xamarin.Forms.Size;
using Thickness = Xamarin.Forms.Thickness;

namespace NorbeTiaLT.KartenZeichnen
{
    public class ControlPopupNeuPunktFang : IXRITRA.XF.Controls.GsPopup
    {
        private readonly Serilog.ILogger Log = App.Log.ForContext<ControlPopupNeuPunktFang>();

        /// <summary>
        /// Outer frame around the grid; OnBindingContextChanged forwards the popup's BindingContext
        /// to it.
        /// </summary>
        private GsMobileLiteFrame pnlMain = new GsMobileLiteFrame();

        private Grid gridMain;

        private GsMobileButton btnErneutMessen;
        private GsMobileButton btnAbstecken;
        private GsMobileButton btnSpeichern;
        private GsMobileImageButton btnBearbeiten;
        private GsMobileImageButton btnGallerie;
        private GsMobileButton btnSchließen;
        private GsMobileButton btnPnr;
        private GsMobileButton btnSy;
        private GsMobileButton btnBemerkung;
        private GsMobileButton btnStab;
        private IXRITRA.XF.Controls.GsLabel lblPosition;
        private GsMobileButton btnPunktVerwerfen;

        /// <summary>
        /// Cached editor for the bound step; filled lazily by EditPunkt or replaced through its
        /// setter.
        /// </summary>
        private PointEditor _EditorPunkt = null;

        public event EventHandler MessungStarten;

        /// <summary>
        /// Handling einer neu eingemessene Punkts
        /// </summary>
        private bool? _IsNeueingemessenDBCheck = null;

        /// <summary>
        /// Tells whether the bound step is a new measurement. The cached answer from the database
        /// lookup started in OnBindingContextChanged wins; that answer is true when no stored point
        /// carries the step's P1. Until the answer arrives, a step with ID 0 counts as new, and
        /// with no BindingContext the result is false.
        /// </summary>
        private bool IsNeueEingemessenerPunkt
        {
            get
            {
                if (_IsNeueingemessenDBCheck.HasValue) return _IsNeueingemessenDBCheck.Value;
                else
                if (BindingContext != null) return DatenbankPunkt.ID == 0;
                else return false;
            }
        }

        /// <summary>
        /// Casts BindingContext without a type check, so it is only meaningful while a
        /// Berechnungsschritt is bound; the handlers test istAltPunkt before relying on it.
        /// </summary>
        private Berechnungsschritt DatenbankPunkt
        {
            get
            {
                return (Berechnungsschritt)((Xamarin.Forms.View)this).BindingContext;
            }
        }

        /// <summary>
        /// Fetches the editor for the bound step's ID on first read and keeps it afterwards.
        /// </summary>
        private PointEditor EditPunkt
        {
            get
            {
                if (_EditorPunkt == null) _EditorPunkt = PointEditorManager.Instanz.GetPoint(DatenbankPunkt.ID);
                return _EditorPunkt;
            }
            // Assigning a new editor redraws the point number, antenna height (which also
            // refreshes the position line), remark and symbol code buttons, so the buttons match
            // the assigned editor.
            set
            {
                _EditorPunkt = value;
                SetP1();
                SetAntennenhöhe();
                SetBemerkung();
                SetSymbolCodeText();
            }
        }

        private IXRITRA.XF.Controls.GsPopup Popup
        {
            get { return this; }
        }

        /// <summary>
        /// Ignores the caller's autoClose and always passes false to the base class, so the dialog
        /// result is set only by the handlers through SetDialogResult.
        /// </summary>
        public override Task<bool> ShowDialog(bool autoClose = true)
        {
            return base.ShowDialog(false);
        }

        /// <summary>
        /// Set to the most recently constructed instance in the constructor.
        /// </summary>
        public static ControlPopupNeuPunktFang Current { get; set; }

        /// <summary>
        /// Builds the eleven-row layout: fix info and close button, position label, point number
        /// with the gallery button, symbol code, remark, antenna height, the measure and stake-out
        /// pair with the edit button, save, a spacer, the discard button and a bottom gap. Nothing
        /// shows point data until a BindingContext arrives.
        /// </summary>
        public ControlPopupNeuPunktFang()
            : base(16, 16)
        {
            Current = this;

            Margin = new Thickness(5);
            pnlMain.Padding = new Thickness(5, 5, 5, 0);
            CornerRadius = 5;
            pnlMain.BackgroundColor = ConstGP.Farben.FensterHintergrundfarbe;

            // Column 1 has the width of a large button and holds the close, gallery and edit
            // buttons; column 0 takes the rest. The spacer and discard rows start at height zero
            // and are opened only for new points.
            this.gridMain = new Grid()
            {
                BackgroundColor = ConstGP.Farben.FensterHintergrundfarbe,
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width=GridLength.Star},
                    new ColumnDefinition{ Width=ConstGP.Größen.GroßerButton },
                },
                RowDefinitions =
                {
                    new RowDefinition{Height=ConstGP.Größen.GroßerButton }, //Fix
                    new RowDefinition{Height=GridLength.Auto }, //Position
                    new RowDefinition{Height=ConstGP.Größen.GroßerButton }, //PNR
                    new RowDefinition{Height=ConstGP.Größen.GroßerButton }, //Symbolcode
                    new RowDefinition{Height=ConstGP.Größen.GroßerButton }, //Bemerkung
                    new RowDefinition{Height=ConstGP.Größen.GroßerButton }, //Stab Höhe
                    new RowDefinition{Height=ConstGP.Größen.GroßerButton }, //Erneut messen / Abstecken
                    new RowDefinition{Height=ConstGP.Größen.GroßerButton }, //Speichern
                    new RowDefinition{Height=new GridLength(0) },  //Abstand
                    new RowDefinition{Height=new GridLength(0) },  //Punkt verwerfen
                    new RowDefinition{Height=5 }, // Abstand-Bottom
                },
            };

            ctrlFixInfo FixInfo = new ctrlFixInfo() { };
            gridMain.Children.Add(FixInfo, 0, 0);

            // Close button in the top-right cell; it is hidden for new points, which leave through
            // save or discard instead.
            btnSchließen = new GsMobileButton()
            {
                Icon = ConstGP.Icons.Close.Hell,
                IconColor=ConstGP.Farben.Rot,
                WidthRequest = ConstGP.Größen.GroßerButton,
                CornerRadius = ConstGP.Größen.CornerRadius,
                Padding = 5,
                HorizontalOptions=LayoutOptions.Center,
                Command = new Command(() =>
                {                    
                    // Wurde der Punkt jemals geändert
                    // Dann KEINEM Abspeichern - Der Temppunkt kann aus der Liste gelöscht werden

                        if (!istAltPunkt()) PointEditorManager.Instanz.RemovePoint(DatenbankPunkt.ID);
                        // Ends the dialog with false; cmdEdit also runs this command when the edit
                        // window has deleted the step.
                        Popup.SetDialogResult(false);

                }),
            };

            gridMain.Children.Add(btnSchließen, 1, 0);

            lblPosition = new IXRITRA.XF.Controls.GsLabel()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor=ConstGP.Farben.TextFarbeHell,
                Margin=new Thickness(0),
                FontFamily="CascadiaCode",
            };
            gridMain.Children.Add(lblPosition, 0, 1);
            // The position text spans both columns because it holds three numbers side by side.
            Grid.SetColumnSpan(lblPosition, 2);

            btnPnr = new GsMobileButton()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor=ConstGP.Farben.TextFarbeHell,
                FontSize=Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            // The point number, symbol code, remark and antenna height buttons open pickers; their
            // handlers return early for a Punkt.
            btnPnr.Clicked += BtnPnr_Clicked;
            gridMain.Children.Add(btnPnr, 0, 2);

            btnSy = new GsMobileButton()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = ConstGP.Farben.TextFarbeHell,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            gridMain.Children.Add(btnSy, 0, 3);

            btnGallerie = new GsMobileImageButton(ConstGP.Icons.Kamera.Hell)
            {
                CornerRadius = ConstGP.Größen.CornerRadius,
                WidthRequest = ConstGP.Größen.GroßerButton,
                Padding=10,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest=ConstGP.Größen.GroßerButton,
                Command = new Command(() =>
                {
                    // Starts the async gallery opening from the synchronous command without
                    // awaiting it, so the command returns at once.
                    _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
                    {
                        await GallerieÖffnenAsync();
                    });
                }),
            };
            gridMain.Children.Add(btnGallerie, 1, 2);

            btnBemerkung = new GsMobileButton()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = ConstGP.Farben.TextFarbeHell,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            gridMain.Children.Add(btnBemerkung, 0, 4);

            btnStab = new GsMobileButton()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = ConstGP.Farben.TextFarbeHell,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            gridMain.Children.Add(btnStab, 0, 5);

            // Two equal columns put re-measure and stake-out side by side in row 6.
            Grid GridMessen = new Grid()
            {
                ColumnDefinitions =
                      {
                        new ColumnDefinition(),
                        new ColumnDefinition()
                      }
            };
            btnErneutMessen = new GsMobileButton(ConstGP.Farben.AkzentFarbe, NamedSize.Medium)
            {
                CornerRadius = ConstGP.Größen.CornerRadius,
                Text = "ern. messen",
                Margin=new Thickness(0),
                HeightRequest = ConstGP.Größen.GroßerButton,
                VerticalOptions=LayoutOptions.Center,
            };
            // The re-measure button is wired to BtnAbstecken_Clicked, which starts a new
            // measurement for a step but stakes out a bound Punkt; the stake-out button uses
            // BtnAbstecken_Clicked1.
            btnErneutMessen.Clicked += BtnAbstecken_Clicked;
            GridMessen.Children.Add(btnErneutMessen ,0, 0);

            btnAbstecken = new GsMobileButton(ConstGP.Farben.AkzentFarbe, NamedSize.Medium)
            {
                CornerRadius = ConstGP.Größen.CornerRadius,
                Text = "abstecken",
                Margin = new Thickness(0),
                HeightRequest = ConstGP.Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
            };
            btnAbstecken.Clicked += BtnAbstecken_Clicked1;
            GridMessen.Children.Add(btnAbstecken, 1, 0);
            gridMain.Children.Add(GridMessen, 0, 6);

            btnBearbeiten = new GsMobileImageButton(ConstGP.Icons.Bearbeiten.Hell)
            {
                CornerRadius = ConstGP.Größen.CornerRadius,
                WidthRequest = ConstGP.Größen.GroßerButton,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = ConstGP.Größen.GroßerButton,
                Command = cmdEdit,
            };
            // The edit button sits in column 1 of the same row as the measure pair.
            gridMain.Children.Add(btnBearbeiten, 1, 6);

            btnSpeichern = new GsMobileButton(ConstGP.Farben.Grün, NamedSize.Medium)
            {
                CornerRadius = ConstGP.Größen.CornerRadius,
                Text = ConstGP.Texte.PunktPunktSpeichern,
                Margin = new Thickness(0),
                HeightRequest = ConstGP.Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ConstGP.Farben.TextFarbeHell,
            };
            btnSpeichern.Clicked += BtnSpeichern_Clicked;
            gridMain.Children.Add(btnSpeichern, 0, 7);
            // Save spans both columns, below the measure row.
            Grid.SetColumnSpan(btnSpeichern, 2);

            btnPunktVerwerfen = new GsMobileButton()
            {
                CornerRadius = ConstGP.Größen.CornerRadius,
                Text = "Punkt verwerfen",
                Margin = new Thickness(0),
                HeightRequest = ConstGP.Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ConstGP.Farben.Rot,
                BackgroundColor = Color.Transparent,
            };
            btnPunktVerwerfen.Clicked += BtnPunktVerwerfen_Clicked;
            // Row 9 keeps height zero until a new point is bound, and the button is also hidden
            // here.
            gridMain.Children.Add(btnPunktVerwerfen, 0, 9);
            Grid.SetColumnSpan(btnPunktVerwerfen, 2);
            btnPunktVerwerfen.IsVisible = false;

            //Command anheften
            btnSy.Clicked += BtnSy_Clicked;
            btnBemerkung.Clicked += BtnBemerkung_Clicked;
            btnStab.Clicked += BtnStab_Clicked;

            pnlMain.Content = gridMain;
            Content = pnlMain;
        }

        /// <summary>
        /// Stakes out the bound step. Pending edits are first saved through SpeichernUndSchließen,
        /// which also creates the next step and ends the dialog with true before staking out
        /// begins.
        /// </summary>
        private async void BtnAbstecken_Clicked1(object sender, EventArgs e)
        {
            Log.TraceStart(nameof(BtnAbstecken_Clicked1));

            if (EditPunkt != null && EditPunkt.Dirty)
            {
                Log.Information("Punkt bearbeitet; Daher abspeichern");
                await SpeichernUndSchließen();
            }

            // GetBerechnungsschritt yields null for a Punkt; this button is hidden in that mode.
            await FormularKarte.Current.BerechnungsschrittAbsteckenAsync(GetBerechnungsschritt());
        }

        /// <summary>
        /// Writes Y, X and height, each with three decimals, into the position label. The height
        /// shifts the stored Z by the stored antenna height minus the edited one. For example, Z
        /// 100.000, stored GNSS_AH 2.000 and edited height 1.800 give 100.000 + 0.200 = 100.200m. A
        /// missing Y, X, Z or GNSS_AH counts as zero.
        /// </summary>
        private void PositionBeschreiben()
        {
            decimal AH = DatenbankPunkt.Werte.GNSS_AH.GetValueOrDefault() - EditPunkt.Antennenhöhe.Value;
            AH = DatenbankPunkt.Werte.Z.GetValueOrDefault() + AH;

            lblPosition.Text = DatenbankPunkt.Werte.Y.GetValueOrDefault().ToString("F3") + "  " +
                     DatenbankPunkt.Werte.X.GetValueOrDefault().ToString("F3") + "  " +
                     AH.ToString("F3") + "m"
            ;
        }

        /// <summary>
        /// Discards the bound step. A step with a positive ID is deleted from the project first,
        /// while an unsaved one (ID 0) only loses its editor entry; the map is then redrawn. For a
        /// Punkt GetBerechnungsschritt returns null and nothing happens.
        /// </summary>
        private void BtnPunktVerwerfen_Clicked(object sender, EventArgs e)
        {
            _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
            {
                var BS = GetBerechnungsschritt();
                if (BS != null)
                {
                    if (BS.ID > 0)
                        await Projektmanager.Instanz.BerechnungsschrittLöschenAsync(BS);

                    PointEditorManager.Instanz.RemovePoint(BS.ID);
                    FormularKarte.Current.Neuzeichnen();

                    // After discarding, the map zooms to the last remaining graphic object. The
                    // dialog result is set after the zoom, or at once when no object remains.
                    var Grafik=Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte.LastOrDefault();
                    if (Grafik!=null)
                    {
                        _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
                        {
                            await Grafik.ZoomToAsync();
                            Popup.SetDialogResult(false);
                        });

                    }
                    else
                        Popup.SetDialogResult(false);
                }

            });
        }

        /// <summary>
        /// Returns the bound step, or null when a Punkt is bound.
        /// </summary>
        private Berechnungsschritt GetBerechnungsschritt()
        {
            if (!istAltPunkt())
                return (Berechnungsschritt)((Xamarin.Forms.View)this).BindingContext;

            return null;
        }

        /// <summary>
        /// Hides the popup while the point number chooser runs and shows it again afterwards,
        /// whatever the choice.
        /// </summary>
        private void BtnPnr_Clicked(object sender, EventArgs e)
        {
            _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
            {
                if (!istAltPunkt())
                {
                    Popup.Close();
                    var P1 = await Klassen.Projektmanager.NächstePunktnummerWählen.StartAsync(DatenbankPunkt,true);
                    if (P1.Aktion != eDialogAction.Abbruch)
                    {
                        // A chosen number is stored when it differs from the stored P1 or from the
                        // editor's current number. Choosing the stored number again therefore
                        // still writes it if the editor held another one.
                        if (P1.Value.Pnr != DatenbankPunkt.Werte.P1 || EditPunkt.P1.Value.Pnr != P1.Value.Pnr)
                        {
                            EditPunkt.P1.Value = P1.Value;
                            SetP1();
                        }
                    }
                    Popup.Show();
                }
            });
        }

        /// <summary>
        /// Only an Ergebnis answer is used; any other action just reopens the popup.
        /// </summary>
        private void BtnStab_Clicked(object sender, EventArgs e)
        {
            _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
            {
                if (!istAltPunkt())
                {
                    Popup.Close();
                    var res = await Formular.FormularEinstellungen.AntennenHöheEinstellenAsync();
                    if (res.Aktion == eDialogAction.Ergebnis)
                    {
                        // The new height goes to the editor when it differs from the stored
                        // GNSS_AH or from the edited height; SetAntennenhöhe then also refreshes
                        // the position height.
                        if (res.Value != DatenbankPunkt.Werte.GNSS_AH || EditPunkt.Antennenhöhe != res.Value)
                        {
                            EditPunkt.Antennenhöhe.Value = res.Value;
                            SetAntennenhöhe();
                        }
                    }
                    Popup.Show();
                }
            });
        }

        /// <summary>
        /// Opens the remark picker preset with the stored remark, closing the popup meanwhile.
        /// </summary>
        private void BtnBemerkung_Clicked(object sender, EventArgs e)
        {
            _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
            {
                if (!istAltPunkt())
                {
                    Popup.Close();
                    var BEM = await Projektmanager.BemerkungWählen.StartAsync(DatenbankPunkt.Werte.BEM);

                    switch (BEM.Aktion)
                    {
                        case eDialogAction.Ergebnis:
                        case eDialogAction.Manuell:
                            // Picking the stored remark again clears the editor's remark, so it no
                            // longer shows as edited.
                            if (BEM.Value == DatenbankPunkt.Werte.BEM)
                                EditPunkt.Bemerkung.Clear();
                            else
                                EditPunkt.Bemerkung.Value = BEM.Value;
                            break;
                        // Leeren stores an empty string as the edited remark instead of clearing
                        // the edit.
                        case eDialogAction.Leeren:
                            EditPunkt.Bemerkung.Value = string.Empty;
                            break;
                    }

                    // Abbruch leaves both the editor and the label untouched.
                    if (BEM.Aktion != eDialogAction.Abbruch)
                        SetBemerkung();

                    Popup.Show();
                }
            });
        }

        /// <summary>
        /// Unlike the other pickers, no dialog action is checked. Whatever StartAsync returns is
        /// compared with the stored and edited code and written to the editor when it differs from
        /// either.
        /// </summary>
        private void BtnSy_Clicked(object sender, EventArgs e)
        {
            _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
            {
                if (!istAltPunkt())
                {
                    Popup.Close();
                    var sy = await Formular.Symbolcode.formularSymbolcodeAuswahl.StartAsync();
                    if (sy != DatenbankPunkt.Werte.SY || EditPunkt.SY != sy)
                    {
                        EditPunkt.SY.Value = sy;
                        SetSymbolCodeText();
                    }
                    Popup.Show();
                }
            });
        }

        private void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            // Starts saving without waiting; the returned task is discarded.
            _ = SpeichernUndSchließen();
        }

        /// <summary>
        /// Saves the step, zooms to the last graphic object for a new point, asks FormularKarte to
        /// create the next step and ends the dialog with true. The JoinableTask is returned so
        /// BtnAbstecken_Clicked1 can await the whole sequence. Nothing happens when no step is
        /// bound.
        /// </summary>
        private JoinableTask SpeichernUndSchließen()
        {
            Log.TraceStart(nameof(BtnSpeichern_Clicked));

            return ConstGP.JoinableTaskFactory.RunAsync(async () =>
            {
                if (DatenbankPunkt != null)
                {
                    // Captured before SpeichernAsync runs, so the zoom decision uses the state the
                    // point had before the upsert.
                    bool Neu = IsNeueEingemessenerPunkt;
                    await SpeichernAsync();

                    if (Neu)
                    {
                        //Letzen Schritt anzeigen
                        try
                        {
                            // Any exception from the zoom is swallowed, so a failed zoom does not
                            // stop the next step or the dialog result.
                            await Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte.LastOrDefault().ZoomToAsync();
                        }
                        catch
                        {}
                    }

                    await FormularKarte.Current.NächsteBerechnungssschrittErstellenAsync(); 

                    Popup.SetDialogResult(true);
                }
            });
        }

        /// <summary>
        /// Copies each edited field into the stored step and mirrors it into FormularKarte's next
        /// step, so the following measurement starts with the same remark, symbol code and antenna
        /// height. Fields the editor does not report as edited keep their stored values.
        /// </summary>
        private async Task SpeichernAsync()
        {
            Log.TraceStart(nameof(SpeichernAsync));

            await ConstGP.JoinableTaskFactory.RunAsync(async () =>
            {
                if (DatenbankPunkt != null)
                {
                    if (EditPunkt.Bemerkung)
                    {
                        Log.Debug("EditPunkt.Bemerkung {0}", EditPunkt.Bemerkung);
                        DatenbankPunkt.Werte.BEM = EditPunkt.Bemerkung;
                        FormularKarte.Current.NächsterBerechnungsschritt.Werte.BEM = DatenbankPunkt.Werte.BEM;
                    }

                    if (EditPunkt.SY)
                    {
                        Log.Debug("DatenbankPunkt.Werte.SY {0}", DatenbankPunkt.Werte.SY);
                        DatenbankPunkt.Werte.SY = EditPunkt.SY;
                        FormularKarte.Current.NächsterBerechnungsschritt.Werte.SY = DatenbankPunkt.Werte.SY;
                    }

                    // The antenna height is taken over only when the next step's SCHRAEG flag is
                    // not set, and a missing flag counts as false. GeländeHöheBerechnenAsync runs
                    // after the new height is in place.
                    if (EditPunkt.Antennenhöhe && !FormularKarte.Current.NächsterBerechnungsschritt.Werte.SCHRAEG.GetValueOrDefault())
                    {
                        Log.Debug("DatenbankPunkt.Werte.GNSS_AH {0}", DatenbankPunkt.Werte.GNSS_AH);
                        DatenbankPunkt.Werte.GNSS_AH = EditPunkt.Antennenhöhe;
                        await DatenbankPunkt.Werte.GeländeHöheBerechnenAsync();
                        FormularKarte.Current.NächsterBerechnungsschritt.Werte.GNSS_AH = DatenbankPunkt.Werte.GNSS_AH;
                    }

                    // A new point gets P1 and OA written directly, while an existing point goes
                    // through SetP1ForUpdate with the same two values.
                    if (EditPunkt.P1)
                    {
                        if (IsNeueEingemessenerPunkt)
                        {
                            DatenbankPunkt.Werte.P1 = EditPunkt.P1.Value.Pnr;
                            DatenbankPunkt.Werte.OA = EditPunkt.P1.Value.ObjektArt;
                        }
                        else
                        {
                            DatenbankPunkt.Werte.SetP1ForUpdate(EditPunkt.P1.Value.Pnr, EditPunkt.P1.Value.ObjektArt);
                        }
                    }

                    // The editor entry is removed before the upsert, so the manager no longer
                    // holds pending edits for this ID once the step is stored.
                    PointEditorManager.Instanz.RemovePoint(DatenbankPunkt.ID);

                    await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(DatenbankPunkt, true);
                    FormularKarte.Current.Neuzeichnen();
                }
            });
        }

        /// <summary>
        /// Returns true only when the BindingContext's exact type is Punkt. A Berechnungsschritt,
        /// any other type, a subclass or null gives false.
        /// </summary>
        private bool istAltPunkt()
        {
            if (BindingContext != null)
            {
                if (BindingContext.GetType() == typeof(Berechnungsschritt))
                {
                    return false;
                }
                if (BindingContext.GetType() == typeof(Punkt))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefers the edited symbol code and then appends the dirty marker; otherwise it shows the
        /// stored code.
        /// </summary>
        private void SetSymbolCodeText()
        {
            string SY = string.Empty;
            string Hinweis = string.Empty;

            if (EditPunkt.SY)
            {
                SY = EditPunkt.SY;
                Hinweis = ConstGP.Texte.AllgemeinDirtyFlag;
            }
            else
            if (DatenbankPunkt.Werte != null)
                SY = DatenbankPunkt.Werte.SY;

            // A code found in the symbol code settings shows its text and coloured icon. An
            // unknown code shows as SY: plus the raw code without icon, and a blank code shows the
            // no-symbol-code text.
            if (!string.IsNullOrWhiteSpace(SY))
            {
                Eingabehilfe_SY SymbolcodObject = GetSymbolcode(SY);
                if (SymbolcodObject != null)
                {
                    btnSy.Text = $"{ SymbolcodObject}{Hinweis}";
                    btnSy.Icon = Funktionen.GetSyImageSource(SymbolcodObject.SY, ConstGP.Größen.ListIconSize, eSVGColor.farbig);
                }
                else
                {
                    btnSy.Text = "SY: " + SY + Hinweis;
                    btnSy.Icon = null;
                }
            }
            else
            {
                btnSy.Text = ConstGP.Texte.PunktKeinSymbolcode + Hinweis;
                btnSy.Icon = null;
            }
        }

        /// <summary>
        /// Follows the same order as SetSymbolCodeText: the edited remark with dirty marker comes
        /// first, then the stored one.
        /// </summary>
        private void SetBemerkung()
        {
            string BEM = string.Empty;
            string Hinweis = string.Empty;

            if (EditPunkt.Bemerkung)
            {
                BEM = EditPunkt.Bemerkung;
                Hinweis = ConstGP.Texte.AllgemeinDirtyFlag;
            }
            else
            if (DatenbankPunkt.Werte != null)
                BEM = DatenbankPunkt.Werte.BEM;


            string Text;
            // A blank remark shows the no-remark text, still followed by the marker when the blank
            // value is an edit.
            if (string.IsNullOrWhiteSpace(BEM))
                Text = ConstGP.Texte.PunktKeineBemerkung + Hinweis;
            else
                Text = "BEM: " + BEM + Hinweis;

            btnBemerkung.Text = Text;
        }

        /// <summary>
        /// The edited antenna height with dirty marker wins over the stored GNSS_AH; with neither,
        /// the button reads STAB: -.
        /// </summary>
        private void SetAntennenhöhe()
        {
            decimal? AH = null;
            string Hinweis = string.Empty;

            if (EditPunkt.Antennenhöhe)
            {
                AH = EditPunkt.Antennenhöhe;
                Hinweis = ConstGP.Texte.AllgemeinDirtyFlag;
            }
            else
            if (DatenbankPunkt.Werte != null && DatenbankPunkt.Werte.GNSS_AH.HasValue)
                AH = DatenbankPunkt.Werte.GNSS_AH;

            string Text;
            if (AH.HasValue)
                Text = $"STAB: {AH}m{Hinweis}";
            else
                Text = "STAB: -" + Hinweis;

            btnStab.Text = Text;

            // The position line is refreshed here because its height depends on the edited antenna
            // height.
            PositionBeschreiben();
        }

        /// <summary>
        /// The edited point number with dirty marker wins over the stored P1; a blank number shows
        /// PNR: -.
        /// </summary>
        private void SetP1()
        {
            string P1 = string.Empty;
            string Hinweis = string.Empty;

            if (EditPunkt.P1)
            {
                P1 = EditPunkt.P1.Value.Pnr;
                Hinweis = ConstGP.Texte.AllgemeinDirtyFlag;
            }
            else
            if (DatenbankPunkt.Werte != null)
                P1 = DatenbankPunkt.Werte.P1;

            string Text;
            if (!string.IsNullOrWhiteSpace(P1))
                Text = "PNR: " + P1 + Hinweis;
            else
                Text = "PNR: -" + Hinweis;
            btnPnr.Text = Text;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Passes the context on to the frame so bindings inside it see the same object.
            pnlMain.BindingContext = BindingContext;

            Log.TraceStart(nameof(OnBindingContextChanged));
            // Cleared so the previous object's database answer does not carry over; until the new
            // lookup finishes, IsNeueEingemessenerPunkt falls back to the ID check.
            _IsNeueingemessenDBCheck = null;

            if (BindingContext != null)
            {
                if (BindingContext.GetType() == typeof(Berechnungsschritt))
                {
                    // Looks for a stored point with the step's P1; no match marks the step as a
                    // new measurement. The task is not awaited, so the layout decision below may
                    // still use the ID fallback.
                    _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
                    {
                        var pkt = await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync(DatenbankPunkt.Werte.P1);
                        _IsNeueingemessenDBCheck = pkt==null;
                    });


                    if (IsNeueEingemessenerPunkt)
                    {
                        // With eleven rows the last index is 10, so the discard row (9) gets a
                        // full button height and the spacer above it (8) gets 10, while the bottom
                        // gap stays 5. A new point hides the close button and disables stake-out.
                        var HeaightIndex = gridMain.RowDefinitions.Count - 1;
                        gridMain.RowDefinitions[HeaightIndex - 1].Height = ConstGP.Größen.GroßerButton;
                        gridMain.RowDefinitions[HeaightIndex - 2].Height = 10;
                        btnSchließen.IsVisible = false;
                        btnPunktVerwerfen.IsVisible = true;
                        btnAbstecken.IsVisible = true;
                        btnAbstecken.IsEnabled = false;
                    }
                    else
                    {
                        // A stored step collapses the spacer and discard rows again and brings
                        // back the close button and an enabled stake-out.
                        var HeaightIndex = gridMain.RowDefinitions.Count - 1;
                        gridMain.RowDefinitions[HeaightIndex - 1].Height = 0;
                        gridMain.RowDefinitions[HeaightIndex - 2].Height = 0;
                        btnSchließen.IsVisible = true;
                        btnPunktVerwerfen.IsVisible = false;
                        btnAbstecken.IsVisible = true;
                        btnAbstecken.IsEnabled = true;
                    }

                    // Assigning the property redraws the buttons from the manager's entry.
                    EditPunkt = PointEditorManager.Instanz.GetPoint(DatenbankPunkt.ID);
                    // An entry without pending edits is refilled from the stored values, and the
                    // Set calls below redraw the buttons with them.
                    if (!EditPunkt.Dirty) EditPunkt.Set(DatenbankPunkt.Werte);
                

                    btnBearbeiten.IsVisible = true;
                    btnSpeichern.IsVisible = true;
                    SetP1();
                    PositionBeschreiben();
                    SetBemerkung();
                    SetSymbolCodeText();
                    SetAntennenhöhe();
                    btnGallerie.IsVisible = true;

                    // Counts the blobs attached to this step; the gallery button turns the accent
                    // colour when at least one exists and the second control background colour
                    // otherwise.
                    _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
                    {
                        // ContinueWith uses TaskScheduler.Current, so the continuation runs on
                        // whatever scheduler is current inside the joinable task. The colour change
                        // is posted to the main thread.
                        await Projektmanager.Instanz.AktivesProjekt.Blobs.GetTableQuery(DatenbankPunkt).CountAsync().ContinueWith((iAnzahl) =>
                        {
                            if (iAnzahl.Result > 0)
                            {
                                Device.BeginInvokeOnMainThread(() => btnGallerie.BackgroundColor = ConstGP.Farben.AkzentFarbe);
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() => btnGallerie.BackgroundColor = ConstGP.Farben.ControlHintergrundfarbe2);
                            }
                        }, TaskScheduler.Current);
                    });
                }
                else
                if (BindingContext.GetType() == typeof(Punkt))
                {
                    // An existing point is shown read-only: edit, gallery, stake-out, save and
                    // antenna height controls are hidden.
                    var pkt = (Punkt)BindingContext;

                    btnBearbeiten.IsVisible = false;
                    btnGallerie.IsVisible = false;
                    btnAbstecken.IsVisible = false;
                    btnSpeichern.IsVisible = false;
                    btnPnr.Text = $"PNR: {pkt.PNR}";
                    // The re-measure button is relabelled because its handler stakes out a bound
                    // Punkt.
                    btnErneutMessen.Text = ConstGP.Texte.PunktAbstecken;

                    btnSy.Text = string.Empty;
                    btnBemerkung.Text = "ALT / Bestands-Punkt";
                    btnStab.Text = string.Empty;
                    btnStab.IsVisible=false;

                    // Shows the configured text for a known symbol code and the raw code
                    // otherwise; a blank code leaves the button empty.
                    if (!string.IsNullOrWhiteSpace(pkt.SY))
                    {
                        btnSy.Text = pkt.SY;

                        var SymbolcodObject = GetSymbolcode(pkt.SY);
                        if (SymbolcodObject != null)
                        {
                            btnSy.Text = SymbolcodObject.ToString();
                        }
                        else
                        {
                            btnSy.Text = $"{pkt.SY}";
                        }
                    }
                }
            }

            Log.TraceStop(nameof(OnBindingContextChanged));
        }

        /// <summary>
        /// Finds the symbol code definition whose SY equals the given code; callers treat null as
        /// an unknown code.
        /// </summary>
        private Eingabehilfe_SY GetSymbolcode(string SY)
        {
            return Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.FindOne(x => x.SY == SY);
        }

        /// <summary>
        /// Only a bound step opens the gallery. A step not yet stored (ID 0) is saved first, so the
        /// gallery page receives a stored step. The popup is closed while the page is shown and
        /// reopened by Frm_Disappearing.
        /// </summary>
        private async Task GallerieÖffnenAsync()
        {
            if (this.BindingContext.GetType() == typeof(Berechnungsschritt))
            {
                if (DatenbankPunkt.ID == 0)
                    await SpeichernAsync();

                Popup.Close();

                var frm = new Formular.Foto.FormularGalerie(DatenbankPunkt);
                frm.Disappearing += Frm_Disappearing;
                await Shell.Current.Navigation.PushAsync(frm, animated: false);
            }
        }

        /// <summary>
        /// Reopens the popup when the gallery page disappears.
        /// </summary>
        private void Frm_Disappearing(object sender, EventArgs e)
        {
            Popup.Show();
        }

        /// <summary>
        /// Builds a new command on each read; the constructor reads it once for the edit button.
        /// The command does nothing for a Punkt.
        /// </summary>
        private Command cmdEdit => new Command(() =>
                {
                    if (!istAltPunkt())
                    {
                        _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
                        {
                            // With pending edits the user chooses between saving them and dropping
                            // the editor entry before the full edit window opens.
                            if (EditPunkt.Dirty)
                            {
                                if (await Application.Current.MainPage.DisplayAlert(string.Empty,"Wollen Sie Ihre Änderungen speichern?",ConstGP.Texte.AllgemeinJa, ConstGP.Texte.AllgemeinNein))
                                {
                                    await SpeichernAsync();
                                }
                                else
                                {
                                    PointEditorManager.Instanz.RemovePoint(DatenbankPunkt.ID);
                                }
                            }

                            // The edit window works on Projektmanager.AktuellerSchritt, so the
                            // bound step is handed over there first.
                            Projektmanager.Instanz.AktuellerSchritt = DatenbankPunkt;
                            Popup.Close();

                            var frm = new Formular.Messen.FormularPunktBearbeitenEigenesFenster();
                            await frm.ShowDialogAsync();
                            // The edit window's own changes are saved after it closes, before its
                            // result is checked.
                            await frm.SpeichernAsync();
                            // If the edit window deleted the step, the close button's command ends
                            // the dialog with false. Otherwise the editor is reloaded from the
                            // manager, which redraws the buttons, and the popup reappears.
                            if (frm.BerechnungsschrittGelöscht)
                            {
                                btnSchließen.Command.Execute(null);
                            }
                            else
                            {
                                EditPunkt = PointEditorManager.Instanz.GetPoint(DatenbankPunkt.ID);
                                Popup.Show();
                            }

                        });
                    }
                });

        /// <summary>
        /// Closes the popup, then either stakes out a bound Punkt or starts a new measurement that
        /// reuses the step's P1, SY and BEM.
        /// </summary>
        private void BtnAbstecken_Clicked(object sender, EventArgs e)
        {
            Log.Information("BtnAbstecken_Clicked");
            
            this.Popup.Close();
            if (istAltPunkt())
            {
                var pkt = (Punkt)BindingContext;
                // Uses the point's position (Lage) in the standard LST from the local settings;
                // when there is none, FirstOrDefault passes null to FormularAbsteckung.
                var l = pkt.Lagen.Where(x => x.LST == Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST).FirstOrDefault();
                _ = ConstGP.JoinableTaskFactory.RunAsync(async () =>
                {
                    await Shell.Current.Navigation.PushAsync(new Formular.Absteckung.FormularAbsteckung(pkt, l), animated: false);
                });
            }
            else
            {
                var BS=((Berechnungsschritt)BindingContext);
                KartenZeichnen.Werkzeuge.PunktMessen.KartenWerkzeugNächsterBerechnungsschrittMessung.Current.MessungStartenAsync(BS.Werte.P1, BS.Werte.SY, BS.Werte.BEM);
            }

        }
    }
}
