/*
 * Shows a map popup for one selected point and lets the user change it or act on it. The binding
 * context sets the mode. A Berechnungsschritt gets an editable point number, symbol code, remark
 * and rod height, plus photo, gallery, edit and save actions. A Punkt is shown read-only and can
 * only be staked out. Values picked in the sub-dialogs are held as pending edits in the _db
 * fields, marked with a " *" suffix, and written into the step only on save. Saving upserts the
 * step and redraws the map; for a new step it also zooms to it and prepares the next one.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Formular.Absteckung;
using NorbeTiaLT.Formular.Foto;
using NorbeTiaLT.Formular.Messen;
using NorbeTiaLT.Formular.Symbolcode;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.KartenZeichnen.Objekte;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using Microsoft.VisualStudio.Threading;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static NorbeTiaLT.Klassen.Konstanten;

namespace NorbeTiaLT.KartenZeichnen {
    /// <summary>
    /// Button texts are filled only by OnBindingContextChanged, so they stay empty until a binding
    /// context is set.
    /// </summary>
    public class ControlPopupKartenAbsteckung : GsPopup {
        private Grid gridMain;
        private GsMobileButton btnAbstecken;
        private GsMobileButton btnSpeichern;
        private GsMobileImageButton btnBearbeiten;
        private GsMobileImageButton btnFoto;
        private GsMobileImageButton btnGallerie;
        private GsMobileButton btnSchließen;
        /// <summary>
        /// Raised by the stake-out button when a Berechnungsschritt is bound, after
        /// AktuellerSchritt has been set to it; an existing Punkt opens the stake-out form directly
        /// instead.
        /// </summary>
        public event EventHandler MessungStarten;

        /// <summary>
        /// Alias for this popup, used by the handlers to hide it while a sub-dialog is open and to
        /// show it again afterwards.
        /// </summary>
        private GsPopup Popup => this;
        private GsMobileLiteFrame pnlMain = new GsMobileLiteFrame();
        private GsMobileButton btnPnr;
        private GsMobileButton btnSy; //Symbolcode
        private GsMobileButton btnBemerkung;
        private GsMobileButton btnStab;
        private GsMobileButton btnPunktVerwerfen;
        /// <summary>
        /// Pending edits not yet saved: HasValue means the user picked a value in a sub-dialog,
        /// while default means the step's stored value is shown. They are written into the step by
        /// BtnSpeichern_Clicked and reset when a different step is bound.
        /// </summary>
        private GsNullable<decimal> _dbAntennenhöhe = default(GsNullable<decimal>);
        private GsNullable<string> _dbSY;
        private GsNullable<string> _dbP1;
        private GsNullable<string> _dbBemerkung;
        /// <summary>
        /// The step whose pending edits are currently held. It is compared by reference, so
        /// re-running the binding refresh for the same step keeps the edits.
        /// </summary>
        private Berechnungsschritt _letzterSchritt;

        public ControlPopupKartenAbsteckung() : base(16, 16) {
            Margin = new Thickness(5);
            pnlMain.Padding = new Thickness(5, 5, 5, 0);
            this.CornerRadius = 5;
            BackgroundColor = Konstanten.Farben.FensterHintergrundfarbe;

            gridMain = new Grid();
            gridMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // Two columns: the text buttons take the remaining width, and the icon buttons on the
            // right get a fixed big-button width.
            gridMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = Klassen.Konstanten.Größen.GroßerButton });

            gridMain.RowDefinitions.Add(new RowDefinition() { Height = Klassen.Konstanten.Größen.GroßerButton });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = Klassen.Konstanten.Größen.GroßerButton });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = Klassen.Konstanten.Größen.GroßerButton });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = Klassen.Konstanten.Größen.GroßerButton });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = Klassen.Konstanten.Größen.GroßerButton });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = Klassen.Konstanten.Größen.GroßerButton });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = Klassen.Konstanten.Größen.GroßerButton });
            // Rows 7 and 8 have zero height, so anything placed there, such as the discard button
            // in row 8, takes no space; the last row adds a 5 unit gap at the bottom.
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = 0 });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = 0 });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = 5 });

            var ctrlFixInfo = new ctrlFixInfo();
            // Row 0 holds the fix info on the left and the close button on the right.
            gridMain.Children.Add(ctrlFixInfo, 0, 0);

            btnSchließen = new GsMobileButton() {
                Icon = Icons.Close.Hell,
                IconColor = Klassen.Konstanten.Farben.Rot,
                WidthRequest = Größen.GroßerButton,
                CornerRadius = Größen.CornerRadius,
                Padding = 5,
                HorizontalOptions = LayoutOptions.Center,
                Command = new Command(() => {
                    Popup.Close();
                })
            };
            gridMain.Children.Add(btnSchließen, 1, 0);

            btnPnr = new GsMobileButton() {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Farben.TextFarbeHell,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            // The PNR text button sits in row 1; its handler is subscribed here, while the SY,
            // remark and rod handlers are subscribed at the end of the constructor.
            btnPnr.Clicked += BtnPnr_Clicked;
            gridMain.Children.Add(btnPnr, 0, 1);

            btnSy = new GsMobileButton() {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Farben.TextFarbeHell,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            gridMain.Children.Add(btnSy, 0, 2);

            btnFoto = new GsMobileImageButton(Icons.Kamera.Hell) {
                CornerRadius = Größen.CornerRadius,
                WidthRequest = Größen.GroßerButton,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = Größen.GroßerButton,
                Command = new Command(() => {
                    // The returned job is not awaited, so the command returns at once while the
                    // photo is taken.
                    JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                        await FotoAufnehmenAsync();
                    });
                })
            };
            gridMain.Children.Add(btnFoto, 1, 1);

            btnBemerkung = new GsMobileButton() {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Farben.TextFarbeHell,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            gridMain.Children.Add(btnBemerkung, 0, 3);

            btnGallerie = new GsMobileImageButton(Icons.Gallerie.Hell) {
                CornerRadius = Größen.CornerRadius,
                WidthRequest = Größen.GroßerButton,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = Größen.GroßerButton,
                Command = new Command(() => {
                    JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                        await GallerieÖffnenAsync();
                    });
                })
            };
            gridMain.Children.Add(btnGallerie, 1, 2);

            btnStab = new GsMobileButton() {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Farben.TextFarbeHell,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            gridMain.Children.Add(btnStab, 0, 4);

            // Stake-out button in row 5, beside the edit icon; its text is changed only when an
            // existing Punkt is bound.
            btnAbstecken = new GsMobileButton(Farben.AkzentFarbe,NamedSize.Medium) {
                CornerRadius = Größen.CornerRadius,
                Text = "Abstecken",
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
            };
            btnAbstecken.Clicked += BtnAbstecken_Clicked;
            gridMain.Children.Add(btnAbstecken, 0, 5);

            // cmdEdit builds a new Command on every read; it is read once here, so the button
            // keeps this one instance.
            btnBearbeiten = new GsMobileImageButton(Icons.Bearbeiten.Hell) {
                CornerRadius = Größen.CornerRadius,
                WidthRequest = Größen.GroßerButton,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = Größen.GroßerButton,
                Command = cmdEdit
            };
            gridMain.Children.Add(btnBearbeiten, 1, 5);

            btnSpeichern = new GsMobileButton(Farben.Grün,NamedSize.Medium) {
                CornerRadius = Größen.CornerRadius,
                Text = Konstanten.Texte.PunktPunktSpeichern,
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Konstanten.Farben.TextFarbeHell
            };
            btnSpeichern.Clicked += BtnSpeichern_Clicked;
            gridMain.Children.Add(btnSpeichern, 0, 6);
            // The save button spans both columns of row 6.
            Grid.SetColumnSpan(btnSpeichern, 2);

            btnPunktVerwerfen = new GsMobileButton() {
                CornerRadius = Größen.CornerRadius,
                Text = "Punkt verwerfen",
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Konstanten.Farben.Rot,
                BackgroundColor = Color.Transparent
            };
            btnPunktVerwerfen.Clicked += BtnPunktVerwerfen_Clicked;
            gridMain.Children.Add(btnPunktVerwerfen, 0, 8);
            Grid.SetColumnSpan(btnPunktVerwerfen, 2);
            // The discard button starts hidden and sits in a zero-height row.
            btnPunktVerwerfen.IsVisible = false;

            btnSy.Clicked += BtnSy_Clicked;
            btnBemerkung.Clicked += BtnBemerkung_Clicked;
            btnStab.Clicked += BtnStab_Clicked;

            pnlMain.Content = gridMain;
            this.Content = pnlMain;
        }

        private void BtnPunktVerwerfen_Clicked(object sender, EventArgs e) {
            JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                // GetBerechnungsschritt gives null for an existing Punkt or for no binding
                // context, and then the click does nothing.
                var bs = GetBerechnungsschritt();
                if (bs != null) {
                    // ID 0 marks a step that was never stored, so nothing is deleted from the
                    // database, but the map is still redrawn.
                    if (bs.ID > 0) {
                        await Projektmanager.Instanz.BerechnungsschrittLöschenAsync(bs);
                    }

                    FormularKarte.Current.Neuzeichnen();
                    // After the redraw, the last graphic object becomes the zoom target; zooming
                    // and closing run as a separate job that this one does not await.
                    GrafikBasis G = Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte.Last();

                    JoinableTask job2 = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                        await G.ZoomToAsync();
                        Popup.Close();
                    });
                }
            });
        }

        private void BtnPnr_Clicked(object sender, EventArgs e) {
            JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                // Existing points have no editable point number, so the click is ignored for them.
                if (!istAltPunkt()) {
                    Popup.Close();
                    var vPunkt = (Berechnungsschritt)this.BindingContext;

                    // The popup is closed first so the number picker is visible, and it is shown
                    // again after the choice.
                    var wResult = await Projektmanager.NächstePunktnummerWählen.StartAsync(vPunkt, true);

                    // A choice counts as an edit when it differs from the stored number or from a
                    // pending one. Example: stored 10, pending 12, user picks 10. The second test
                    // is true, so the pending value becomes 10 and the text reads "PNR: 10 *".
                    // With no pending value, picking 10 changes nothing.
                    if (wResult.Value.Pnr != vPunkt.Werte.P1 || _dbP1.HasValue && _dbP1.Value != wResult.Value.Pnr) {
                        SetP1(wResult.Value.Pnr, " *");
                        _dbP1 = wResult.Value.Pnr;
                    }
                    Popup.Show();
                }
            });
        }

        /// <summary>
        /// Returns the bound step, or null for an existing Punkt; a null binding context also gives
        /// null through the cast.
        /// </summary>
        private Berechnungsschritt GetBerechnungsschritt() {
            if (!istAltPunkt()) {
                return (Berechnungsschritt)this.BindingContext;
            } else {
                return null;
            }
        }

        private void BtnSpeichern_Clicked(object sender, EventArgs e) {
            JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                var bs = GetBerechnungsschritt();
                if (bs != null) {
                    // Captured before the upsert, so it reflects whether the step was unsaved when
                    // the button was pressed.
                    bool Neu = (bs.ID == 0);

                    // Only pending values are copied; stored values are left as they are. Remark,
                    // symbol code and rod height are also set on FormularKarte's next step, while
                    // the point number is written to this step only.
                    if (_dbBemerkung.HasValue) {
                        bs.Werte.BEM = _dbBemerkung.Value;
                        FormularKarte.Current.NächsterBerechnungsschritt.Werte.BEM = bs.Werte.BEM;
                    }
                    if (_dbSY.HasValue) {
                        bs.Werte.SY = _dbSY.Value;
                        FormularKarte.Current.NächsterBerechnungsschritt.Werte.SY = bs.Werte.SY;
                    }
                    if (_dbAntennenhöhe.HasValue) {
                        bs.Werte.GNSS_AH = _dbAntennenhöhe.Value;
                        FormularKarte.Current.NächsterBerechnungsschritt.Werte.GNSS_AH = bs.Werte.GNSS_AH;
                    }
                    if (_dbP1.HasValue) {
                        bs.Werte.P1 = _dbP1.Value;
                    }

                    await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(bs, true);

                    // The map is redrawn after the upsert. For a new step, the last graphic object
                    // after the redraw is zoomed to, and then the next step is prepared through
                    // FormularKarte.
                    FormularKarte.Current.Neuzeichnen();
                    if (Neu) {
                        GrafikBasis g = Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte.Last();

                        await g.ZoomToAsync();
                        await FormularKarte.Current.NächsteBerechnungssschrittErstellenAsync();
                    }

                    // The popup closes only when a step was bound. The pending fields are not
                    // cleared here; they are reset once a different step is bound.
                    Popup.Close();
                }
            });
        }

        private void BtnStab_Clicked(object sender, EventArgs e) {
            JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                if (!istAltPunkt()) {
                    Popup.Close();
                    var vPunkt = (Berechnungsschritt)this.BindingContext;
                    // The rod-height result is compared the same way as the point number: a
                    // difference from the stored height or from a pending one becomes a pending
                    // edit with the asterisk.
                    var wResult = await FormularEinstellungen.AntennenHöheEinstellenAsync();
                    if (wResult.Value != vPunkt.Werte.GNSS_AH || _dbAntennenhöhe.HasValue && _dbAntennenhöhe.Value != wResult.Value) {
                        SetAntennenhöhe(wResult.Value, " *");
                        _dbAntennenhöhe = wResult.Value;
                    }
                    Popup.Show();
                }
            });
        }

        private void BtnBemerkung_Clicked(object sender, EventArgs e) {
            JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                if (!istAltPunkt()) {
                    Popup.Close();
                    var vPunkt = (Berechnungsschritt)this.BindingContext;

                    // The picker starts from the stored remark, not from a pending one.
                    var wResult = await Projektmanager.BemerkungWählen.StartAsync(vPunkt.Werte.BEM);

                    if (wResult.Value != vPunkt.Werte.BEM || _dbBemerkung.HasValue && _dbBemerkung.Value != wResult.Value) {
                        SetBemerkung(wResult.Value, " *");
                        _dbBemerkung = wResult.Value;
                    }
                    Popup.Show();
                }
            });
        }

        private void BtnSy_Clicked(object sender, EventArgs e) {
            JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                if (!istAltPunkt()) {
                    Popup.Close();
                    var vPunkt = (Berechnungsschritt)this.BindingContext;
                    var wResult = await formularSymbolcodeAuswahl.StartAsync();

                    // When the setting asks for it, a new symbol code also blanks the remark as a
                    // pending edit, so saving stores an empty remark unless the user edits it.
                    if (wResult != vPunkt.Werte.SY || _dbSY.HasValue && _dbSY.Value != wResult) {
                        SetSymbolCodeText(wResult, " *");
                        _dbSY = wResult;
                        if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.BemerkungNachSyWechselLeeren) {
                            SetBemerkung("", " *");
                            _dbBemerkung = "";
                        }
                    }
                    Popup.Show();
                }
            });
        }

        /// <summary>
        /// True only when a Punkt is bound; a Berechnungsschritt, any other type or no binding
        /// context gives false. The check compares the exact runtime type, so a derived type
        /// matches neither branch.
        /// </summary>
        private bool istAltPunkt() {
            if (this.BindingContext != null) {
                if (this.BindingContext.GetType() == typeof(Berechnungsschritt)) {
                    return false;
                } else if (this.BindingContext.GetType() == typeof(Punkt)) {
                    return true;
                }
            }

            return false;
        }

        private void SetSymbolCodeText(string SymbolCode, string PostFix = "") {
            // A blank or whitespace code shows just the suffix with no icon. A code found in the
            // input aids shows that entry's text and a coloured icon, and an unknown code is shown
            // as typed. SymbolCode must not be null because of the Trim call.
            if (SymbolCode.Trim().Length > 0) {
                var wSyz = GetSymbolcode(SymbolCode);
                if (wSyz != null) {
                    btnSy.Text = string.Format("{0}{1}", wSyz, PostFix);
                    btnSy.Icon = Funktionen.GetSyImageSource(wSyz.SY, Größen.ListIconSize, eSVGColor.farbig, false);
                } else {
                    btnSy.Text = SymbolCode + PostFix;
                    btnSy.Icon = null;
                }
            } else {
                btnSy.Text = string.Empty + PostFix;
                btnSy.Icon = null;
            }
        }

        private void SetBemerkung(string BEM, string PostFix = "") {
            if (string.IsNullOrWhiteSpace(BEM)) {
                btnBemerkung.Text = Konstanten.Texte.PunktKeineBemerkung + PostFix;
            } else {
                btnBemerkung.Text = "BEM: " + BEM + PostFix;
            }
        }

        /// <summary>
        /// Example: 1.5 with the suffix gives "STAB: 1.5m *", and null gives "STAB: -". The decimal
        /// is formatted with the current culture.
        /// </summary>
        private void SetAntennenhöhe(decimal? value, string PostFix = "") {
            if (value.HasValue) {
                btnStab.Text = "STAB: " + value.ToString() + "m" + PostFix;
            } else {
                btnStab.Text = "STAB: -" + PostFix;
            }
        }

        /// <summary>
        /// A blank or whitespace number shows a dash, as in "PNR: -".
        /// </summary>
        private void SetP1(string value, string PostFix = "") {
            if (!string.IsNullOrWhiteSpace(value)) {
                btnPnr.Text = "PNR: " + value + PostFix;
            } else {
                btnPnr.Text = "PNR: -" + PostFix;
            }
        }

        /// <summary>
        /// The content panel is given the same binding context. A Berechnungsschritt fills in its
        /// fields, showing pending edits with the suffix. An existing point hides the photo, gallery, edit and rod-height
        /// buttons and fills in its read-only fields.
        /// </summary>
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            pnlMain.BindingContext = BindingContext;

            App.Log.TraceStart("OnBindingContextChanged");

            if (this.BindingContext != null) {
                if (this.BindingContext.GetType() == typeof(Berechnungsschritt)) {
                    Berechnungsschritt bs = (Berechnungsschritt)this.BindingContext;
                    // A different step instance discards the pending edits of the previous one,
                    // while the same instance keeps them. This lets the photo and gallery actions
                    // refresh the view without losing edits.
                    if (!ReferenceEquals(bs, _letzterSchritt)) {
                        _letzterSchritt = bs;
                        _dbAntennenhöhe = default(GsNullable<decimal>);
                        _dbSY = default(GsNullable<string>);
                        _dbP1 = default(GsNullable<string>);
                        _dbBemerkung = default(GsNullable<string>);
                    }
                    btnBearbeiten.IsVisible = true;
                    btnFoto.IsVisible = true;
                    btnGallerie.IsVisible = true;
                    btnStab.IsVisible = true;
                    // Each field shows its pending value with " *" when there is one, else the
                    // stored value without suffix. A null symbol code becomes an empty string so
                    // that SetSymbolCodeText can trim it.
                    SetP1(_dbP1.HasValue ? _dbP1.Value : bs.Werte.P1, _dbP1.HasValue ? " *" : "");
                    SetSymbolCodeText((_dbSY.HasValue ? _dbSY.Value : bs.Werte.SY) ?? string.Empty, _dbSY.HasValue ? " *" : "");
                    SetBemerkung(_dbBemerkung.HasValue ? _dbBemerkung.Value : bs.Werte.BEM, _dbBemerkung.HasValue ? " *" : "");
                    SetAntennenhöhe(_dbAntennenhöhe.HasValue ? (decimal?)_dbAntennenhöhe.Value : bs.Werte.GNSS_AH, _dbAntennenhöhe.HasValue ? " *" : "");
                } else if (this.BindingContext.GetType() == typeof(Punkt)) {
                    // Clearing the remembered step means the next bound step, even the same one as
                    // before, starts without pending edits.
                    _letzterSchritt = null;
                    Punkt pkt = (Punkt)this.BindingContext;
                    btnBearbeiten.IsVisible = false;
                    btnFoto.IsVisible = false;
                    btnGallerie.IsVisible = false;

                    btnPnr.Text = "PNR: " + pkt.PNR;
                    btnAbstecken.Text = Konstanten.Texte.PunktAbstecken;
                    btnSy.Text = string.Empty;
                    btnBemerkung.Text = "ALT / Bestands-Punkt";
                    btnStab.Text = string.Empty;
                    btnStab.IsVisible = false;

                    // The symbol code shows the input aid's text when the code is known, else the
                    // raw code; a blank code leaves the button empty.
                    if (!string.IsNullOrWhiteSpace(pkt.SY)) {
                        btnSy.Text = pkt.SY;
                        var wSYZ = GetSymbolcode(pkt.SY);
                        if (wSYZ != null) {
                            btnSy.Text = wSYZ.ToString();
                        } else {
                            btnSy.Text = pkt.SY;
                        }
                    }

                    //Altpunkte besitzen keine Bilder
                }
            }

            App.Log.TraceStop("OnBindingContextChanged");
        }

        private void BindingContextAufHauptthreadAktualisieren() {
            // Queues the refresh on the main thread, whereas BindingContextAktualisieren below
            // runs it directly on the calling thread.
            this.Dispatcher.BeginInvokeOnMainThread(() => {
                this.OnBindingContextChanged();
            });
        }

        private void BindingContextAktualisieren() {
            this.OnBindingContextChanged();
        }

        private Eingabehilfe_SY GetSymbolcode(string SY) {
            // Looks up the entry by its exact SY string; null means no entry matches, and the
            // callers treat that as an unknown code.
            return Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.FindOne(x => x.SY == SY);
        }

        private async Task FotoAufnehmenAsync() {
            // Only steps can take photos; for any other bound type nothing happens. Afterwards the
            // view is refreshed, and pending edits survive because the step instance is unchanged.
            if (this.BindingContext.GetType() == typeof(Berechnungsschritt)) {
                var pkt = (Berechnungsschritt)this.BindingContext;
                Kamera Kamera = new Kamera(pkt);
                await Kamera.TakePictureAsync();
                OnBindingContextChanged();
            }
        }

        private async Task GallerieÖffnenAsync() {
            if (this.BindingContext.GetType() == typeof(Berechnungsschritt)) {
                var pkt = (Berechnungsschritt)this.BindingContext;
                // Loads the blobs of this step, newest first. The gallery opens only when at least
                // one exists; otherwise the popup stays open.
                var lstBlobs = await Projektmanager.Instanz.AktivesProjekt.Blobs.GetTableQuery(pkt).OrderByDescending(x => x.Datum).ToListAsync();
                if (lstBlobs.Count > 0) {
                    Popup.Close();
                    FormularGalerie frm = new FormularGalerie(pkt);
                    frm.Disappearing += Frm_Disappearing;
                    await Shell.Current.Navigation.PushAsync(frm, false);
                }
                // Whether or not the gallery opened, the view is refreshed, queued to the main
                // thread from a worker task.
                await Task.Run(() => {
                    Dispatcher.BeginInvokeOnMainThread(() => {
                        OnBindingContextChanged();
                    });
                });
            }
        }

        /// <summary>
        /// Shows the popup again when the gallery page leaves the screen.
        /// </summary>
        private void Frm_Disappearing(object sender, EventArgs e) {
            Popup.Show();
        }

        /// <summary>
        /// Returns a new Command on every read. The step becomes Projektmanager's current step
        /// before the edit window opens. Once the dialog completes, its SpeichernAsync is called
        /// and the popup is shown again. Existing points are ignored.
        /// </summary>
        private Command cmdEdit {
            get {
                return new Command(() => {
                    if (!this.istAltPunkt()) {
                        Projektmanager.Instanz.AktuellerSchritt = (Berechnungsschritt)this.BindingContext;
                        JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                            Popup.Close();
                            var frm = new FormularPunktBearbeitenEigenesFenster();
                            await frm.ShowDialogAsync();
                            await frm.SpeichernAsync();
                            Popup.Show();
                        });
                    }
                });
            }
        }

        private void BtnAbstecken_Clicked(object sender, EventArgs e) {
            App.Log.Information("BtnAbstecken_Clicked");
            // The popup closes before the mode is checked, for both kinds of point.
            Popup.Close();
            if (this.istAltPunkt()) {
                var pkt = (Punkt)this.BindingContext;
                // Picks the first position whose LST equals the default LST from the local
                // settings. When none matches, l is null and is passed to the stake-out form as
                // null.
                Lage l = pkt.Lagen.Where(x => x.LST == Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST).FirstOrDefault();
                JoinableTask job = Konstanten.JoinableTaskFactory.RunAsync(async () => {
                    await Shell.Current.Navigation.PushAsync(new FormularAbsteckung(pkt, l), false);
                });

            } else {
                // For a step, it becomes the current step and the subscribers of MessungStarten
                // take over.
                Projektmanager.Instanz.AktuellerSchritt = (Berechnungsschritt)this.BindingContext;
                MessungStarten?.Invoke(this, new EventArgs());
            }
        }
    }


}
