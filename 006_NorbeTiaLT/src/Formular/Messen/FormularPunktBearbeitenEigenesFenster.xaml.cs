/*
 * Builds a point-editing page entirely in code: a four-column grid with an accuracy display, an
 * info control, the point code, point-number stepping, a measure button, remark and symbol-code
 * buttons and step navigation, plus a separate TableView of further properties that is shown on
 * its own page. The page's BindingContext is the current Berechnungsschritt, read through Schritt;
 * handlers write Schritt.Werte, set Schritt.Dirty, and SpeichernAsync upserts a dirty step through
 * Projektmanager. The navigation methods save first, reload all steps of the active calculation,
 * switch steps through SetSchrittAsync (which saves again and updates
 * Projektmanager.Instanz.AktuellerSchritt), and rewrite the title with the point's position. A
 * measurement disables the buttons, runs the GNSS measurement, fills the step from the result and
 * saves it. Handlers are wired only outside design mode, and the first Appearing loads or creates
 * the step to edit.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using DevExpress.XamarinForms.Editors;
using PELNOMEX.ImEx.Norbetia2;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.Messverfahren;
using NorbeTiaLT.Controls;
using NorbeTiaLT.HilfsKlassen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Klassen.Converter;
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using Microsoft.VisualStudio.Threading;
using Serilog;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static NorbeTiaLT.Klassen.AudioManager;
using Datenbank = NorbeTia.Datenbank;

namespace NorbeTiaLT.Formular.Messen
{
    /// <summary>
    /// Ein Eigenes Fenster für von der FormularMessen aufgerufene Formulare.
    /// 
    /// Dieser Klasse entspricht der FormularMessen, baut das Formular aber komplett im Codebehind auf, so hat man besser Kontrolle
    /// über Layout und ist von Converter und Co. etwas unabhängig
    /// </summary>
    public class FormularPunktBearbeitenEigenesFenster : GsMobileLitePage
    {
        /// <summary>
        /// Row-1 control; it gets no binding context of its own, so it inherits the page's
        /// BindingContext, which is the current step.
        /// </summary>
        private ctrlFixInfo FixInfo;
        /// <summary>
        /// Zeigt die Punktgenauigkeit in horizontaler Richtung an.
        /// </summary>
        private ctrlDOP_horizontal ctrlGenauigkeit;
        /// <summary>
        /// Ändert die Punktnummer manuell um 1 nach oben oder unten
        /// </summary>
        private GsMobileButton btnP1Vor, btnPunktnummer, btnP1Nach;

        /// <summary>
        /// Button um die Messung für den aktuellen Punkt zu starten bzw. zu stoppen
        /// </summary>
        private GsMobileButtonLongPress btnMessungStarten;

        /// <summary>
        /// Navigationelemente um in der Berechnung zu navigieren
        /// </summary>
        private GsMobileButton btnZurück, btnWeiter, btnNeu, btnSonstigePunkte;

        /// <summary>
        /// Formular um nicht lagegenaue Felder auszufüllen
        /// </summary>
        private TableView tblSonstigeFelder;



        /// <summary>
        /// Soll-HöhenAntennenhöhe, um sonststige EIgenschaften auszufüllen
        /// </summary>
        private TextCell cellAH, cellSH;
        /// <summary>
        /// Row-7 buttons that show the step's remark (through BemToTextKonverter) and its symbol
        /// code; btnSY also carries an icon rendered from that symbol code by Set_btnSyIcon.
        /// </summary>
        private GsMobileButton btnBemerkung, btnSY;

        /// <summary>
        /// Text- oder Datenzellen um alle weiteren Eigenschaften dar/einzustellen
        /// </summary>
        private TextCell cellSY, cellOA, cellABM, cellGST, cellDES;

        /// <summary>
        /// Toolbaritem, um allgemeine Punktinformationen anzuzeigen
        /// </summary>
        private ToolbarItem btnInfo;
        /// <summary>
        /// Toolbaritem, um die Berechnung zu löschen
        /// </summary>
        private ToolbarItem btnPunktLöschen;

        /// <summary>
        /// Wenn <c>true</c> wurde der Punkt gelöscht. Das wird vom Aufrufer abgefragt, um entsprechend Icons oder Commands
        /// zu aktivieren/deaktivieren
        /// </summary>
        public bool BerechnungsschrittGelöscht { get; private set; } = false;

        /// <summary>
        /// Soll sicherstellen, dass alle Controls auf dieser Page nur das erste mal gesetzt werden können
        /// </summary>
        private bool FirstAppearing = true;

        /// <summary>
        /// Logger bound to this class's context; every TraceStart in this class is paired with a
        /// TraceStop on the normal path so the trace brackets each method.
        /// </summary>
        private Serilog.ILogger Log = App.Log.ForContext<FormularPunktBearbeitenEigenesFenster>();

        /// <summary>
        /// Generiert die Seite
        /// </summary>
        public FormularPunktBearbeitenEigenesFenster()
        {
            // The constructor only builds controls and wires handlers; no step is loaded here,
            // because the BindingContext is assigned later by SetSchrittAsync, mostly on the first
            // Appearing.
            Log.TraceStart(".ctor");

            #region Neu mit Grid

            // Outer layout: four equal-width columns (star sizing by default) and ten rows, mostly
            // auto-height, with row 8 taking the remaining space so the navigation block is pushed
            // to the bottom.
            Grid Page = new Grid() { Margin = Konstanten.Größen.MarginLinksRechts };

            for (int i = 0; i <= 3; i++)
            {
                Page.ColumnDefinitions.Add(new ColumnDefinition());
            }

            Page.RowDefinitions.Add(new RowDefinition() { Height = Konstanten.Größen.HorizontalDopHeight }); // Zeile 0: Horizontale Genauigkeit
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // Zeile 1: Fixtyp
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // Zeile 2: Punktcode
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // Zeile 3: Beschriftung: "Punktnummer"
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // Zeile 4: Navigation in Punktnummern control
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // Zeile 5: Messung steuern
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // Zeile 6: Beschriftung: "Bemerkung"
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // Zeile 7: Navigation in Bemerkung
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star }); // Zeile 8: Navigation Punktnummern
            Page.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // Span widths derived from the column count: with 4 columns, GanzeLinie is 4,
            // DreiViertel is Convert.ToInt32(3.0) = 3 and Halbe is Convert.ToInt32(2.0) = 2.
            // Adding columns changes all spans that use these values.
            int GanzeLinie = Page.ColumnDefinitions.Count();
            int DreiViertel = Convert.ToInt32(GanzeLinie * 0.75);
            int Halbe = Convert.ToInt32(GanzeLinie * 0.5);

            // Zeile 0: horizontale Genauigkeit
            ctrlGenauigkeit = new ctrlDOP_horizontal()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = Konstanten.Größen.HorizontalDopHeight,
                BindingContext = App.Instance.GNSSAntenne
            };
            // Children.Add takes column then row, so this puts the accuracy display at column 0,
            // row 0; the span on the next line stretches it across all four columns.
            Page.Children.Add(ctrlGenauigkeit, 0, 0);
            Grid.SetColumnSpan(ctrlGenauigkeit, GanzeLinie);

            // Zeile 1: Fixinfo
            FixInfo = new ctrlFixInfo();
            Page.Children.Add(FixInfo, 0, 1);
            Grid.SetColumnSpan(FixInfo, GanzeLinie);

            // Zeile 2: Pcode
            GsMobileButton btnPCODE = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                HeightRequest = Konstanten.Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The point code is an integer shown as text through PunktcodeKonverter; the same
            // converter type maps the chosen text back to an index in CmbPunktcode_Clicked, so
            // both directions stay consistent.
            btnPCODE.SetBinding(SimpleButton.TextProperty, "Werte.PCODE", converter: new PunktcodeKonverter());
            Page.Children.Add(btnPCODE, 0, 2);
            Grid.SetColumnSpan(btnPCODE, GanzeLinie);

            // Zeile 3: Punktnummer
            Label lblPunktnummer = new GsLabel()
            {
                TextColor = Konstanten.Farben.TextFarbeHell,
                Text = Konstanten.Texte.PunktPunktnummerLang,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Caption row above the point-number controls; it spans the full width.
            Page.Children.Add(lblPunktnummer, 0, 3);
            Grid.SetColumnSpan(lblPunktnummer, GanzeLinie);

            // Zeile 4: Navigation in Punktnummern-control
            btnP1Vor = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                HeightRequest = Konstanten.Größen.GroßerButton,
                Icon = Konstanten.Icons.PfeilLinks.Hell,
                WidthRequest = Konstanten.Größen.StandardButton
            };
            // Column 0 holds the decrement arrow, columns 1 to 2 the number itself (span Halbe =
            // 2), column 3 the increment arrow.
            Page.Children.Add(btnP1Vor, 0, 4);

            btnPunktnummer = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                HeightRequest = Konstanten.Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Binds the button text to the step's point number, so changes made by
            // BtnP1Vor_Clicked and BtnP1Nach_Clicked show up here without further code.
            btnPunktnummer.SetBinding(SimpleButton.TextProperty, "Werte.P1");
            Page.Children.Add(btnPunktnummer, 1, 4);
            Grid.SetColumnSpan(btnPunktnummer, Halbe);

            btnP1Nach = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                HeightRequest = Konstanten.Größen.GroßerButton,
                Icon = Konstanten.Icons.PfeilRechts.Hell
            };
            // Increment arrow in the last column, right of the two-column point-number button.
            Page.Children.Add(btnP1Nach, 3, 4);

            // Zeile 5: Messung steuern
            btnMessungStarten = new GsMobileButtonLongPress(Konstanten.Farben.AkzentFarbe)
            {
                Margin = new Thickness(0, 14, 0, 0),
                HeightRequest = Konstanten.Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
            };
            // Must run after btnMessungStarten has been created, because it writes the button's
            // text; it is called again whenever the epoch count is changed by a long press.
            BeschreibeEpochen();

            // Measure button across the full width in row 5; it starts hidden in the
            // non-design-mode branch below.
            Page.Children.Add(btnMessungStarten, 0, 5);
            Grid.SetColumnSpan(btnMessungStarten, GanzeLinie);

            // Zeile 6: Beschriftung Bemerkung/SCODE
            lblPunktnummer = new GsLabel()
            {
                TextColor = Konstanten.Farben.TextFarbeHell,
                Text = Konstanten.Texte.PunktBemerkung,
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Remark caption spans columns 0 to 2 (DreiViertel = 3) so it lines up with
            // btnBemerkung below it.
            Page.Children.Add(lblPunktnummer, 0, 6);
            Grid.SetColumnSpan(lblPunktnummer, DreiViertel);

            // This label sits in column 3 above btnSY and carries the long symbol-code caption.
            Label lblBemerkung = new GsLabel()
            {
                TextColor = Konstanten.Farben.TextFarbeHell,
                Text = Konstanten.Texte.PunktSymbolCodeLang,
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Symbol-code caption in the last column, next to the remark caption.
            Page.Children.Add(lblBemerkung, 3, 6);

            // Zeile 7: Navigation Bemerkung SCODE (Trennung anhand Schrittweite
            btnBemerkung = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                Text = Konstanten.Texte.PunktBemerkung,
                Margin = new Thickness(0, 14, 0, 0),
                HeightRequest = Konstanten.Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center,
            };
            // The fixed Text from the initializer shows only until a binding context exists; the
            // one-way binding then replaces it with the converted remark.
            btnBemerkung.SetBinding(SimpleButton.TextProperty, "Werte.BEM", BindingMode.OneWay, new BemToTextKonverter());
            // Remark button spans three columns, matching its caption.
            Page.Children.Add(btnBemerkung, 0, 7);
            Grid.SetColumnSpan(btnBemerkung, DreiViertel);

            btnSY = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                Text = Konstanten.Texte.PunktSymbolCodeKurz,
                Margin = new Thickness(0, 14, 0, 0),
                HeightRequest = Konstanten.Größen.GroßerButton,
                VerticalOptions = LayoutOptions.Center                
            };
            // One-way binding: the symbol code is changed only through cellSY_Clicked, which
            // writes Schritt.Werte.SY.
            btnSY.SetBinding(SimpleButton.TextProperty, "Werte.SY", BindingMode.OneWay);
            // Symbol-code button in column 3, row 7.
            Page.Children.Add(btnSY, 3, 7);

            // Zeile 8: Navigation Punktnummern 
            Grid grdPunktNavigation = new Grid()
            {
                VerticalOptions = LayoutOptions.End
            };
            grdPunktNavigation.ColumnDefinitions.Add(new ColumnDefinition());
            grdPunktNavigation.ColumnDefinitions.Add(new ColumnDefinition());
            grdPunktNavigation.ColumnDefinitions.Add(new ColumnDefinition());
            grdPunktNavigation.ColumnDefinitions.Add(new ColumnDefinition());
            grdPunktNavigation.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grdPunktNavigation.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // Sonstige Punkteigenschaften
            btnSonstigePunkte = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                Text = Konstanten.Texte.PunktSonstigeEigenschaften,
                HeightRequest = Konstanten.Größen.GroßerButton,
                VerticalOptions = LayoutOptions.End
            };
            // Inner grid also has four columns, so spanning GanzeLinie (4) covers its whole width.
            grdPunktNavigation.Children.Add(btnSonstigePunkte, 0, 0);
            Grid.SetColumnSpan(btnSonstigePunkte, GanzeLinie);

            // Zurück
            btnZurück = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                HeightRequest = Konstanten.Größen.GroßerButton,
                Icon = Konstanten.Icons.PfeilLinks.Hell,
                VerticalOptions = LayoutOptions.End
            };
            // Back and forward take one column each in row 1 of the inner grid.
            grdPunktNavigation.Children.Add(btnZurück, 0, 1);

            // Weiter
            btnWeiter = new GsMobileButton(Konstanten.Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                HeightRequest = Konstanten.Größen.GroßerButton,
                Icon = Konstanten.Icons.PfeilRechts.Hell,
                VerticalOptions = LayoutOptions.End
            };
            grdPunktNavigation.Children.Add(btnWeiter, 1, 1);

            // Neu
            btnNeu = new GsMobileButton(Konstanten.Farben.AkzentFarbe, NamedSize.Medium)
            {
                HeightRequest = Konstanten.Größen.GroßerButton,
                Text = Konstanten.Texte.PunktNeuerPunkt,
                Icon = Konstanten.Icons.NeuerPunkt.Dunkel,
                VerticalOptions = LayoutOptions.End
            };
            // New point takes columns 2 to 3 of the inner grid (span Halbe = 2).
            grdPunktNavigation.Children.Add(btnNeu, 2, 1);
            Grid.SetColumnSpan(btnNeu, Halbe);

            // The inner grid fills the star-sized row 8 and aligns its content to the end, so the
            // buttons stay at the bottom.
            Page.Children.Add(grdPunktNavigation, 0, 8);
            Grid.SetColumnSpan(grdPunktNavigation, GanzeLinie);

            #endregion

            // Only the grid becomes the page content; tblSonstigeFelder below is built once and
            // shown later on a separate page by BtnSonstigeEigenschaften_Clicked.
            Content = Page;

            #region Sonstige Felder (Darstellung, Binding in ViewModel die Umwandlung in Property/String)

            
            // Fixed row height (HasUnevenRows = false) using the same height as the accuracy row;
            // the view is filled with two sections, point information and survey information.
            tblSonstigeFelder = new TableView() { RowHeight = Konstanten.Größen.HorizontalDopHeight, BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe, HasUnevenRows = false, VerticalOptions = LayoutOptions.FillAndExpand };
            TableSection tblSection;

            // Each section gets a title in the accent colour; the second section is created by
            // reassigning tblSection.
            tblSonstigeFelder.Root = new TableRoot();
            tblSection = new TableSection() { Title = Konstanten.Texte.PunktInformation, TextColor = Konstanten.Farben.AkzentFarbe };
            tblSonstigeFelder.Root.Add(tblSection);

            // Every cell shows a fixed title and, as detail, a one-way bound value converted to
            // text; tapping a cell runs the command wired in the constructor's event region, which
            // writes Schritt.Werte directly.
            cellSY = new TextCell()
            {
                Text = Konstanten.Texte.PunktSymbolCodeLang, TextColor = Konstanten.Farben.Punktinformationen.Titel,
                DetailColor = Konstanten.Farben.Punktinformationen.Beschreibung
            };
            // Same SY value as btnSY, here converted through SYKonverter for the detail line.
            cellSY.SetBinding(TextCell.DetailProperty, "Werte.SY", BindingMode.OneWay, new SYKonverter());
            tblSection.Add(cellSY);

            cellOA = new TextCell()
            {
                Text = Konstanten.Texte.PunktALKISObjektart,
                TextColor = Konstanten.Farben.Punktinformationen.Titel,
                DetailColor = Konstanten.Farben.Punktinformationen.Beschreibung
            };
            // Object type text is shown through ValueToTextKonverter; cellOA_Clicked stores the
            // chosen entry's OA value.
            cellOA.SetBinding(TextCell.DetailProperty, "Werte.OA", BindingMode.OneWay, new ValueToTextKonverter());
            tblSection.Add(cellOA);

            cellABM = new TextCell()
            {
                Text = Konstanten.Texte.PunktAbmarkungsart,
                TextColor = Konstanten.Farben.Punktinformationen.Titel,
                DetailColor = Konstanten.Farben.Punktinformationen.Beschreibung
            };
            // The marking value is stored as a value from the ABM input helpers and shown as text
            // through ABMKonverter.
            cellABM.SetBinding(TextCell.DetailProperty, "Werte.ABM", BindingMode.OneWay, new ABMKonverter());
            tblSection.Add(cellABM);

            cellGST = new TextCell()
            {
                Text = Konstanten.Texte.PunktGenaugkeitsStufeLang,
                TextColor = Konstanten.Farben.Punktinformationen.Titel,
                DetailColor = Konstanten.Farben.Punktinformationen.Beschreibung
            };
            // GST is nullable; cellGST_Clicked sets it to null or to a value from the configured
            // list.
            cellGST.SetBinding(TextCell.DetailProperty, "Werte.GST", BindingMode.OneWay, new GSTKonverter());
            tblSection.Add(cellGST);

            cellDES = new TextCell()
            {
                Text = Konstanten.Texte.PunktHerkunft,
                TextColor = Konstanten.Farben.Punktinformationen.Titel,
                DetailColor = Konstanten.Farben.Punktinformationen.Beschreibung
            };
            // DES is set the same way as GST, from the configured DES list.
            cellDES.SetBinding(TextCell.DetailProperty, "Werte.DES", BindingMode.OneWay, new DESKonverter());
            tblSection.Add(cellDES);

            tblSection = new TableSection()
            {
                Title = Konstanten.Texte.PunktAufnahmeInformationen,
                TextColor = Konstanten.Farben.AkzentFarbe
            };
            // Second section with antenna height and target height.
            tblSonstigeFelder.Root.Add(tblSection);

            cellAH = new TextCell()
            {
                Text = Konstanten.Texte.PunktAntennenhöheLang,
                TextColor = Konstanten.Farben.Punktinformationen.Titel,
                DetailColor = Konstanten.Farben.Punktinformationen.Beschreibung
            };
            // Antenna height in metres; a change of GNSS_AH triggers RechneZNeu through
            // Werte_PropertyChanged.
            cellAH.SetBinding(TextCell.DetailProperty, "Werte.GNSS_AH", BindingMode.OneWay, new MeterToTextKonverter());
            tblSection.Add(cellAH);

            cellSH = new TextCell()
            {
                Text = Konstanten.Texte.PunktSollhöhe,
                TextColor = Konstanten.Farben.Punktinformationen.Titel,
                DetailColor = Konstanten.Farben.Punktinformationen.Beschreibung
            };
            // Target height, also shown through MeterToTextKonverter and edited in
            // frmEingabeSollhöhe.
            cellSH.SetBinding(TextCell.DetailProperty, "Werte.SH", BindingMode.OneWay, new MeterToTextKonverter());
            tblSection.Add(cellSH);

            #endregion

            #region Events

            // In design mode none of the toolbar items, handlers or commands exist, and the
            // buttons stay visible.
            if (!DesignMode.IsDesignModeEnabled)
            {

                #region Toolbar Items

                // Info toolbar item: CheckKoordinatenInfo enables it only while GNSS_ANZEP has a
                // value, and the handler opens frmPunktinformation only when that count is above
                // zero.
                btnInfo = new ToolbarItem(Konstanten.Texte.ToolbarButtonTextInfo, Konstanten.Icons.Informationen.Hell.File,
                    () =>
                    {
                        if (Schritt.Werte.GNSS_ANZEP.Value > 0)
                        {
                            // Navigation runs on the JoinableTaskFactory so the synchronous
                            // toolbar callback can start the async push without blocking.
                            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                                   {
                                       await Shell.Current.Navigation.PushAsync(new frmPunktinformation(), false);
                                   });
                        }
                    })
                {
                    Order = ToolbarItemOrder.Default,
                    Priority = 0
                };
                ToolbarItems.Add(btnInfo);

                // Delete toolbar item: asks for confirmation with the point number, then deletes
                // the step, sets BerechnungsschrittGelöscht and leaves the page.
                btnPunktLöschen = new ToolbarItem(Konstanten.Texte.ToolbarButtonTextLöschen, Konstanten.Icons.Löschen_Mülleimer.Hell.File,
                    () =>
                    {
                        // Read when the item is tapped, so the step shown at that moment is the
                        // one deleted.
                        Datenbank.Projekt.Berechnungsschritt Berechnungsschritt = BindingContext as Datenbank.Projekt.Berechnungsschritt;


                         JoinableTask t = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                               {
                                   Boolean erg = await App.Instance.MainPage.DisplayAlert("", string.Format(Konstanten.Texte.PunktLöschenAbfrage, Berechnungsschritt.Werte.P1),
    Konstanten.Texte.AllgemeinLöschen, Konstanten.Texte.PunktLöschenAbfrageNein);
                                   // Only an explicit confirmation deletes; choosing the other
                                   // button leaves the step and the page unchanged.
                                   if (erg == true)
                                   {
                                       await Projektmanager.Instanz.BerechnungsschrittLöschenAsync(Berechnungsschritt);
                                       // Set after deletion and before leaving the page, so the
                                       // caller sees the flag once this page is gone.
                                       BerechnungsschrittGelöscht = true;
                                       await Shell.Current.Navigation.PopAsync();
                                   }
                               });
                    })
                {
                    Order = ToolbarItemOrder.Default,
                    Priority = 0
                };
                ToolbarItems.Add(btnPunktLöschen);

                #endregion

                // Each time a step is assigned as BindingContext, this subscribes to its Werte and
                // refreshes the symbol icon.
                BindingContextChanged += FrmMessen_BindingContextChanged;
                btnZurück.Clicked += BtnZurück_Clicked;
                btnWeiter.Clicked += BtnWeiter_Clicked;
                btnNeu.Clicked += btnNeu_Clicked;                
                btnPCODE.Clicked += CmbPunktcode_Clicked;
                btnP1Vor.Clicked += BtnP1Vor_Clicked;
                btnP1Nach.Clicked += BtnP1Nach_Clicked;
                btnPunktnummer.Clicked += BtnPunktnummer_Clicked;
                btnMessungStarten.Clicked += BtnMessungStarten_Clicked;
                // A long press opens the epoch selection instead of starting a measurement; a
                // normal tap goes to BtnMessungStarten_Clicked.
                btnMessungStarten.LongPressCommand = cmdEpochenAuswahl;
                // First-time loading happens on Appearing, not in the constructor, because it
                // needs async database access.
                this.Appearing += FrmMessen_Appearing;

                // The remaining taps are bound as Commands; btnSY and cellSY share cellSY_Clicked,
                // so both edit the same symbol code.
                cellAH.Command = new Command(() => cellAH_Clicked());
                cellSH.Command = new Command(() => cellSH_Clicked());
                btnBemerkung.Command = new Command(() => BtnBemerkung_Clicked());
                btnSY.Command = new Command(() => cellSY_Clicked());
                cellSY.Command = new Command(() => cellSY_Clicked());                
                cellOA.Command = new Command(() => cellOA_Clicked());
                cellABM.Command = new Command(() => cellABM_Clicked());
                cellGST.Command = new Command(() => cellGST_Clicked());
                cellDES.Command = new Command(() => cellDES_Clicked());
                btnSonstigePunkte.Command = new Command(() => BtnSonstigeEigenschaften_Clicked());

                // Anfangs diverse Controls ausblenden

                btnNeu.IsVisible = false;
                btnZurück.IsVisible = false;
                btnWeiter.IsVisible = false;
                btnMessungStarten.IsVisible = false;
            }
            #endregion

            // Closes the trace started at the top of the constructor.
            Log.TraceStop(".ctor");
        }

        /// <summary>
        /// Expression-bodied property: each read builds a new Command; it is read once in the
        /// constructor and assigned to the long-press command.
        /// </summary>
        private Command cmdEpochenAuswahl => new Command( () => 
        
            {
                JoinableTask t = Konstanten.JoinableTaskFactory.RunAsync(async () =>

                {
                    // A result of zero or less leaves the global setting and the button text
                    // unchanged; a positive count is stored in the project-wide GNSS settings, so
                    // it affects every later measurement, not just this point.
                    int intEPoche = await Klassen.Funktionen.EpochenWählenAsync();
                    if (intEPoche > 0)
                    {
                        Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen = intEPoche;
                        BeschreibeEpochen();
                    }
                });

            });

        /// <summary>
        /// Writes the measure button text as the start text plus the auto-stop epoch count,
        /// singular for counts up to 1 and plural above, e.g. 1 gives "... 1 Epoche" and 5 gives
        /// "... 5 Epochen".
        /// </summary>
        void BeschreibeEpochen()

        {
            if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen <= 1)
            {
                btnMessungStarten.Text = Konstanten.Texte.MessungStarten + Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen.ToString() + " Epoche";
            }
            else if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen > 1)
            {
                btnMessungStarten.Text = Konstanten.Texte.MessungStarten + Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen.ToString() + " Epochen";
            }
        }
        /// <summary>
        /// Each read returns the application-wide antenna object as it is at that moment, with no
        /// caching on the page.
        /// </summary>
        private BasisGNSS Antenne
        {
            /*
            20200721: Hier muss eine aktuell konnektierte Antenne gelifert werden, wenn die Messungssteuerung ausgelagert ist.
             */
            get
            {                
                return App.Instance.GNSSAntenne;
            }
        }

        /// <summary>
        /// Opens the point-number dialog for the current step; a cancelled dialog or a blank number
        /// changes nothing, but the chosen-number log line is written in every case.
        /// </summary>
        private void BtnPunktnummer_Clicked(object sender, EventArgs e)
        {

            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                Log.TraceStart(nameof(BtnPunktnummer_Clicked));
                DialogResult<Punktnummer> P1 = await Projektmanager.NächstePunktnummerWählen.StartAsync(Schritt, true);
                if (P1.Aktion != eDialogAction.Abbruch)
                {
                    if (!string.IsNullOrWhiteSpace(P1.Value.Pnr))
                    {
                        // The number it had is kept, so the stored point is renamed (not left behind).
                        Schritt.Werte.SetP1ForUpdate(P1.Value.Pnr, P1.Value.ObjektArt);
                        // Written to the database right away (second argument false) and then
                        // flagged dirty, so the next SpeichernAsync upserts it again with true.
                        await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(Schritt, false);
                        Schritt.Dirty = true;
                    }
                }
                Log.Information("Punktnummer: " + Schritt.Werte.P1 + " gewählt");
                Log.TraceStop(nameof(BtnPunktnummer_Clicked));
            });

        }

        /// <summary>
        /// Kümmert sich darum, Einheiten umzurechnen o.ä.
        /// </summary>
        private void FrmMessen_BindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext != null)
            {
                // From here on, changes to this Werte object drive RechneZNeu,
                // CheckKoordinatenInfo and the symbol icon through Werte_PropertyChanged.
                Schritt.Werte.PropertyChanged += Werte_PropertyChanged;
                Set_btnSyIcon(Schritt.Werte.SY);
            }
        }

        /// <summary>
        /// Dispatches on the property name string: antenna height recalculates Z, the epoch count
        /// refreshes the Info button, the symbol code refreshes the icon; other names are ignored.
        /// </summary>
        private void Werte_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GNSS_AH")
            {
                RechneZNeu();
            }
            else if (e.PropertyName == "GNSS_ANZEP")
            {
                CheckKoordinatenInfo();
            }
            else if (e.PropertyName == "SY")
            {
                Set_btnSyIcon(Schritt.Werte.SY);
            }
        }

        /// <summary>
        /// Derives the point height from the GNSS height: Z = GNSS_Z minus the global height offset
        /// minus the antenna height.
        /// </summary>
        private void RechneZNeu()
        {
            Log.TraceStart(nameof(RechneZNeu));
            // A null GNSS_Z makes this lifted comparison false, as does zero or a negative value,
            // so Z is then left unchanged.
            if (Schritt.Werte.GNSS_Z > (decimal)0)
            {
                Log.Debug("GNNS_Z Wert größer 0");
                // Höhenoffset und ggf. AH abziehen                
                this.Schritt.Werte.Z = (Convert.ToDecimal(Schritt.Werte.GNSS_Z) - (decimal)Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Höhenoffset) - Schritt.Werte.GNSS_AH;
            }
            else
            {
                Log.Debug("GNNS_Z Wert <= 0; Z wird nicht berechnet");
            }
            Log.TraceStop(nameof(RechneZNeu));
        }

        /// <summary>
        /// A blank or null symbol code removes the icon; otherwise the icon is rendered from the
        /// code at size 24 in colour.
        /// </summary>
        private void Set_btnSyIcon(string SY)
        {
            if (!string.IsNullOrWhiteSpace(SY))
            {
                btnSY.Icon = Klassen.Funktionen.GetSyImageSource(SY, 24, eSVGColor.farbig, false);
            }
            else
            {
                btnSY.Icon = null;                
            }
        }

        /// <summary>
        /// Runs the whole measurement flow of MessungStartenAsync without blocking the click
        /// handler.
        /// </summary>
        private void BtnMessungStarten_Clicked(object sender, EventArgs e)
        {
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
               {
                   Log.TraceStart(nameof(BtnMessungStarten_Clicked));
                   await MessungStartenAsync();
                   Log.TraceStop(nameof(BtnMessungStarten_Clicked));
               });
        }

        /// <summary>
        /// Punktnummer manuell nach oben setzen
        /// </summary>
        private void BtnP1Nach_Clicked(object sender, EventArgs e)
        {

            JoinableTask t = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                int wert = 0;
                // A failed TryParse leaves wert at 0, so the loop starts from 0. Example: P1 "A7"
                // with stored numbers 3, 12 and "X" gives 12 + 1 = 13; with no numeric numbers at
                // all the result is 1.
                if (!int.TryParse(Schritt.Werte.P1, out wert))
                {
                    // Bei nicht numerischer Punktnummer höchste Punktnummer + 1 verwenden                
                    foreach (var itm in await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung))
                    {
                        int tmp = 0;
                        if (int.TryParse(itm.Werte.P1, out tmp))
                        {
                            if (tmp > wert) wert = tmp;
                        }
                    }
                }
                wert++;
                // Setze höhere Punktnummer
                Schritt.Werte.P1 = wert.ToString();
                Schritt.Dirty = true;
            });
        }

        /// <summary>
        /// Punktnummer manuell zurückstellen
        /// </summary>
        private void BtnP1Vor_Clicked(object sender, EventArgs e)
        {
            int wert = 0;
            if (int.TryParse(Schritt.Werte.P1, out wert))
            {
                wert--;
                if (wert < 0) wert = 0;
                // Setze niedrigere Punktnummer
                Schritt.Werte.P1 = wert.ToString();
                Schritt.Dirty = true;
            }
        }

        /// <summary>
        /// Shows the point codes from PunktcodeKonverter.GPSValues as an action sheet; cancel or a
        /// dismissed sheet (null) changes nothing.
        /// </summary>
        private void CmbPunktcode_Clicked(object sender, EventArgs e)
        {
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                PunktcodeKonverter PcodeConverter = new PunktcodeKonverter();
                String erg = await DisplayActionSheet(Konstanten.Texte.PunktPunktCodeLang, Konstanten.Texte.AllgemeinAbbruch, null, PcodeConverter.GPSValues);
                if (!string.IsNullOrWhiteSpace(erg))
                {
                    if (erg != Konstanten.Texte.AllgemeinAbbruch)
                    {
                        // Maps the chosen text back to its integer code; a negative index from the
                        // converter is not stored.
                        int index = (int)PcodeConverter.ConvertBack(erg, typeof(int), null, System.Globalization.CultureInfo.CurrentCulture);
                        if (index >= 0)
                        {
                            Schritt.Werte.PCODE = index;
                        }
                    }
                }

            });
        }

        /// <summary>
        /// Creates or selects the next point with the checks of NeuerPunktAsync enabled.
        /// </summary>
        private void btnNeu_Clicked(object sender, EventArgs e)
        {
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await NeuerPunktAsync(true);

            });
        }

        /// <summary>
        /// Enables or disables all interactive page buttons together; the change is queued on the
        /// main thread, so it can take effect after this method returns.
        /// </summary>
        private void ButtonsEinschalten(Boolean value)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                btnP1Vor.IsEnabled = value;
                btnPunktnummer.IsEnabled = value;
                btnP1Nach.IsEnabled = value;
                btnMessungStarten.IsEnabled = value;
                btnZurück.IsEnabled = value;
                btnWeiter.IsEnabled = value;
                btnNeu.IsEnabled = value;
                btnSonstigePunkte.IsEnabled = value;
          });
        }

        /// <summary>
        /// Runs a measurement for the current step: disables the buttons, optionally confirms
        /// overwriting, measures, stores the result, plays a sound, and re-enables the buttons on
        /// every path, including after an exception.
        /// </summary>
        public async Task MessungStartenAsync()
        {
            Log.TraceStart(nameof(MessungStartenAsync));
            ButtonsEinschalten(false);

            try
            {
                // Punkt hat vorhandene Werte
                if (Schritt.Werte.GNSS_ANZEP.HasValue)
                {
                    Boolean erg = await Klassen.Funktionen.DisplayAlertAsync(Konstanten.Texte.PunktMesswerteVorhandenTrotzdemAuslösen,
                        Konstanten.Texte.AllgemeinJa, Konstanten.Texte.AllgemeinNein);

                    if (erg == false)
                    {
                        // Declining re-enables the buttons before the early return, because the
                        // closing ButtonsEinschalten(true) is skipped on this path.
                        ButtonsEinschalten(true);
                        return;
                    }
                }

                // Passes the page itself into the measurement routine; a null result counts as a
                // failed measurement and only plays the error sound.
                Messergebnis Messergebnis = await Klassen.Funktionen.GNSSMessungStartenAsync(this);

                if (Messergebnis != null)
                {
                    // A progress form is shown while the result is stored; the using block
                    // disposes it once storing and the end sound are done.
                    using (frmProgress frmp = new frmProgress())
                    {
                        frmp.Titel = Konstanten.Texte.MessungWirdGespeichert;
                        await MessungAbschließenAsync(Messergebnis);
                        AudioManager.PlayAudio(eAudioFile.MessungBeenden);
                    }
                }
                else
                {
                    AudioManager.PlayAudio(eAudioFile.MessungFehler);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, with no message to the user; execution falls through
                // to re-enabling the buttons.
                Log.Error(ex, "Messung starten");
            }

            ButtonsEinschalten(true);
            Log.TraceStop(nameof(MessungStartenAsync));
        }

        /// <summary>
        /// With MitMeldungsÜberprüfung set, a dirty step is checked before moving on: no epochs
        /// (null or 0) blocks with a message, and a missing or negative GNSS_Z needs a Yes to
        /// continue. A step that is not dirty skips these checks.
        /// </summary>
        public async Task NeuerPunktAsync(bool MitMeldungsÜberprüfung = true)
        {
            if (MitMeldungsÜberprüfung == true)
            {
                // Bestehende Station vorhanden, keine Messung
                if (Schritt != null && Schritt.Dirty)
                {
                    if (!Schritt.Werte.GNSS_ANZEP.HasValue || Schritt.Werte.GNSS_ANZEP.Value == 0)
                    {
                        await DisplayAlert("", Konstanten.Texte.PunktKeineMesswerte, Konstanten.Texte.AllgemeinOK);
                        return;
                    }

                    // Keine Höhe gemessen
                    if (!Schritt.Werte.GNSS_Z.HasValue || Schritt.Werte.GNSS_Z.Value < 0)
                    {
                        if (!await DisplayAlert("", Konstanten.Texte.PunktKeinZOderZUnterNull,
                            Konstanten.Texte.AllgemeinJa, Konstanten.Texte.AllgemeinNein))
                        {
                            return;
                        }
                    }
                }

                // Saving here only happens on the checked path; without checks,
                // LetzterOderNeuerSchrittAsync still saves the dirty step first.
                await SpeichernAsync();
            }
            await LetzterOderNeuerSchrittAsync();
        }

        /// <summary>
        /// Upserts the current step only when it is non-null and dirty, then clears Dirty; on an
        /// exception Dirty stays true, the error is logged and its full text is shown in an alert.
        /// </summary>
        public async Task SpeichernAsync()
        {
            try
            {
                Log.TraceStart(nameof(SpeichernAsync));
                // Speichern
                if (Schritt != null
                    && Schritt.Dirty == true)
                {
                    // The true argument is used for regular saves, while single field edits
                    // elsewhere call the upsert with false.
                    await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(Schritt, true);
                    Schritt.Dirty = false;
                }
                Log.TraceStop(nameof(SpeichernAsync));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await DisplayAlert("", ex.ToString(), Konstanten.Texte.AllgemeinOK);
            }
        }

        /// <summary>
        /// Moves to the following stored step; see NächsterSchrittAsync.
        /// </summary>
        private void BtnWeiter_Clicked(object sender, EventArgs e)
        {
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
               {
                   await NächsterSchrittAsync();
               });
        }

        /// <summary>
        /// Moves to the preceding stored step; see VorherigerSchrittAsync.
        /// </summary>
        private void BtnZurück_Clicked(object sender, EventArgs e)
        {
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await VorherigerSchrittAsync();
            });
        }

        /// <summary>
        /// Runs its body only on the first Appearing: it adopts the project-wide current step,
        /// creates a first GPS step if the active calculation has none, sets the title and adds the
        /// test point.
        /// </summary>
        private void FrmMessen_Appearing(object sender, EventArgs e)
        {
            JoinableTask t = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (FirstAppearing)
                {
                    if (Projektmanager.Instanz.AktuellerSchritt != null)
                        await this.SetSchrittAsync(Projektmanager.Instanz.AktuellerSchritt);

                    // This list is loaded before any new step is created, so for an empty
                    // calculation the title shows index 1 of 0 steps.
                    List<Datenbank.Projekt.Berechnungsschritt> lstBerechnungen = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung);

                    // FirstAppearing is cleared only after the awaits above; the outer check stops
                    // later Appearing events from running this body again once it is set.
                    if (!DesignMode.IsDesignModeEnabled && FirstAppearing)
                    {
                        FirstAppearing = false;
                        if (lstBerechnungen.Any() == false)
                        {
                            // Requests a new GPS step with empty object type, symbol, remark and
                            // number; SetSchrittAsync makes it the page's and the project's
                            // current step.
                            await SetSchrittAsync(await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Konstanten.BerechnungsschrittTypen.GPS,
                                string.Empty, string.Empty, string.Empty, string.Empty));
                        }
                    }

                    BeschreibePunktIndex(lstBerechnungen);

                    // Testpunkt darstellen
                    GsTestPunktKlasse.AddIxritraPunktTest(this,
                        Projektmanager.Instanz.AktuellerSchritt.Get3DKoordinate(),
                        Projektmanager.Instanz.AktuellerSchritt.Werte.BEM);
                }
            }
            );
        }

        /// <summary>
        /// Stores a finished measurement: only a result with IstGültig true fills the step's
        /// values, refreshes the Info button, flags the step and saves it; an invalid result
        /// changes nothing here.
        /// </summary>
        private async Task MessungAbschließenAsync(Messergebnis Messung)
        {
            try
            {
                Log.TraceStart(nameof(MessungAbschließenAsync));
                if (Messung.IstGültig == true)
                {
                    // Werte anhand Einstellungen ausfüllen
                    this.Schritt.Werte = await Klassen.Funktionen.FülleBerechnungsschrittAsync(Schritt.Werte, Messung);

                    // Darstellung auffrischen
                    CheckKoordinatenInfo();

                    // Ist ab jetzt faktisch mit Messung
                    Schritt.Dirty = true;
                    await SpeichernAsync();
                }
                Log.TraceStop(nameof(MessungAbschließenAsync));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Errors while storing are logged and shown to the user with the full exception
                // text.
                await DisplayAlert(Konstanten.Texte.PunktPunktSpeichern, ex.ToString(), Konstanten.Texte.AllgemeinOK);
            }
        }

        /// <summary>
        /// Saves the current step, then moves to the step before it in the active calculation and
        /// updates the title.
        /// </summary>
        private async Task VorherigerSchrittAsync()
        {
            await SpeichernAsync();

            List<Datenbank.Projekt.Berechnungsschritt> lstBerechnungen = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung);

            // An unsaved step (ID 0) has no place in the list, so back jumps to the last stored
            // step; with an empty list the method returns without touching the title.
            if (Schritt.ID == 0)
            {
                Datenbank.Projekt.Berechnungsschritt tmp = lstBerechnungen.LastOrDefault();
                if (tmp == null) return;
                await SetSchrittAsync(tmp);
            }
            else
            {
                // Picks the last step, in list order, whose ID is below the current one; on the
                // first step there is none and the page stays as it is.
                Datenbank.Projekt.Berechnungsschritt tmp = lstBerechnungen.Where(x => x.ID < Schritt.ID).LastOrDefault();
                if (tmp != null) await SetSchrittAsync(tmp);
            }

            BeschreibePunktIndex(lstBerechnungen);
        }

        /// <summary>
        /// Sets the page title to the current step's 1-based position and the total count. Example:
        /// list IDs 4, 7, 9 with current ID 7 gives 2 of 3; an unsaved step (ID 0) is not found and
        /// gives 4 of 3.
        /// </summary>
        private void BeschreibePunktIndex(List<Datenbank.Projekt.Berechnungsschritt> lstBerechnungen)
        {
            Log.TraceStart(nameof(BeschreibePunktIndex));
            // Also refreshes the Info button, so every navigation path that updates the title
            // updates it as well.
            CheckKoordinatenInfo();

            int Index = -1;
            for (int i = 0; i <= lstBerechnungen.Count() - 1; i++)
            {
                if (lstBerechnungen[i].ID == Schritt.ID)
                {
                    Index = i + 1;
                    break;
                }
            }

            if (Index == -1) Index = lstBerechnungen.Count() + 1;

            // Prozedur aufrufen indem das Titellabel des Fensters geändert wird
            String text = string.Format(Konstanten.Texte.PunktBeschreibungPunktIndex, Index, lstBerechnungen.Count());
            // The title is set on the main thread because this can run on the task continuation of
            // an async navigation.
            MainThread.BeginInvokeOnMainThread(() => Title = text);

            Log.TraceStop(nameof(BeschreibePunktIndex)); ;
        }

        /// <summary>
        /// Enables the Info toolbar item exactly when the current step has an epoch count (any
        /// value, including 0) and disables it otherwise; the change is queued on the main thread
        /// and not awaited.
        /// </summary>
        private void CheckKoordinatenInfo()
        {
            Log.TraceStart(nameof(CheckKoordinatenInfo));
            if (Schritt != null && (Schritt.Werte.GNSS_ANZEP.HasValue == true))
            {
                Task TTasks = MainThread.InvokeOnMainThreadAsync(() =>
                {
                    btnInfo.IsEnabled = true;
                });
            }
            else
            {
                Task T = MainThread.InvokeOnMainThreadAsync(() =>
                {
                    btnInfo.IsEnabled = false;
                });
            }
            Log.TraceStop(nameof(CheckKoordinatenInfo));
        }

        /// <summary>
        /// Prüft, ob es einen letzten Schritt (mit Messwerten) gibt. Falls ja, diesen anzeigen (Anderenfalls bleibt die Darstellung erhalten)
        /// Andererfalls neuen Schritt mit Werten der letzten Messung erstellen oder einen leeren neuen erstellen
        /// </summary>
        private async Task LetzterOderNeuerSchrittAsync()
        {            
            // Saves the current step first, so the last-step lookup below sees its stored state.
            await SpeichernAsync();
            List<Datenbank.Projekt.Berechnungsschritt> lstBerechnungen = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung);

            // An unsaved current step (ID 0) is kept as it is, and only the title is updated.
            if (Schritt != null && Schritt.ID == 0)
            {
                // Bei ID 0 (nicht gespeichertem Punkt) darf hier nichts geändert werden
            }
            else
            {
                // Zugewiesenen Bunktcode etc. von vorhandenem Punkt annehmen
                Datenbank.Projekt.Berechnungsschritt tmpLast = lstBerechnungen.LastOrDefault();
                // If the last stored step has no epoch count it has never been measured, so it is
                // shown again instead of creating another empty point.
                if (tmpLast != null && !(tmpLast.Werte.GNSS_ANZEP.HasValue))
                {
                    await SetSchrittAsync(tmpLast);
                }
                else
                {
                    // Nächsten Berechnungspunkt anhand Konfiguration anlegen
                    Datenbank.Projekt.Berechnungsschritt tmpNew = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(
                        Konstanten.BerechnungsschrittTypen.GPS,
                        tmpLast?.Werte.OA, tmpLast?.Werte.SY, tmpLast?.Werte.BEM, tmpLast?.Werte.P1);
                    // Einmalige Werte

                    if (tmpLast != null && tmpLast.Werte.GST.HasValue)
                    {
                        tmpNew.Werte.GST = tmpLast.Werte.GST;
                    }
                    if (tmpLast != null && tmpLast.Werte.GNSS_AH.HasValue)
                    {
                        tmpNew.Werte.GNSS_AH = tmpLast.Werte.GNSS_AH;
                    }
                    if (tmpLast != null && !string.IsNullOrEmpty(tmpLast.Werte.BEM))
                    {
                        tmpNew.Werte.BEM = tmpLast.Werte.BEM;
                    }
                    if (tmpLast != null && !string.IsNullOrEmpty(tmpLast.Werte.SY))
                    {
                        tmpNew.Werte.SY = tmpLast.Werte.SY;
                    }
                    // SetSchrittAsync saves the previous step; the new step is marked dirty only
                    // afterwards and saved right away, so it exists in the database even if the
                    // user leaves at once.
                    await SetSchrittAsync(tmpNew);
                    tmpNew.Dirty = true; // Dann wirds auch gespeichert falls der Anwender gleich wegnavigiert
                    await SpeichernAsync();
                    // Appended locally so the title counts the new step without another database
                    // read.
                    lstBerechnungen.Add(tmpNew);
                }
            }
            BeschreibePunktIndex(lstBerechnungen);
        }

        /// <summary>
        /// Saves, then moves to the first step in list order whose ID is above the current one; on
        /// the last stored step nothing changes except the title.
        /// </summary>
        private async Task NächsterSchrittAsync()
        {
            await SpeichernAsync();
            List<Datenbank.Projekt.Berechnungsschritt> lstBerechnungen = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung);

            // An unsaved current step (ID 0) is kept; moving forward from it is not possible.
            if (Schritt != null && Schritt.ID == 0)
            {
                // Bei ID 0 (nicht gespeichertem Punkt) darf hier nichts geändert werden
            }
            else
            {
                Datenbank.Projekt.Berechnungsschritt tmp = lstBerechnungen.Where(x => x.ID > Schritt.ID).FirstOrDefault();
                if (tmp != null)
                {
                    // Zugewiesenen Bunktcode etc. von vorhandenem Punkt annehmen
                    await SetSchrittAsync(tmp);
                }
            }

            BeschreibePunktIndex(lstBerechnungen);
        }

        /// <summary>
        /// Cast of the BindingContext; null while no step is assigned, and the cast fails if the
        /// context holds another type.
        /// </summary>
        public Datenbank.Projekt.Berechnungsschritt Schritt
        {
            get => (Datenbank.Projekt.Berechnungsschritt)BindingContext;
        }
        /// <summary>
        /// Saves the outgoing step before switching; SpeichernAsync reads Schritt from the
        /// BindingContext, so swapping the order would save the incoming step and lose unsaved
        /// edits of the old one.
        /// </summary>
        public async Task SetSchrittAsync(Datenbank.Projekt.Berechnungsschritt value)
        {
            await SpeichernAsync();
            BindingContext = value;
            // Keeps the project-wide current step in line with the page, which FrmMessen_Appearing
            // reads on first display.
            Projektmanager.Instanz.AktuellerSchritt = value;
        }

        /// <summary>
        /// Opens the remark dialog with the current remark; result and manual entries replace it,
        /// clearing sets it to empty, and other actions keep it.
        /// </summary>
        private void BtnBemerkung_Clicked()
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                Log.TraceStart(nameof(BtnBemerkung_Clicked));
                DialogResult<string> erg = await Projektmanager.BemerkungWählen.StartAsync(Schritt.Werte.BEM);

                switch (erg.Aktion)
                {
                    case eDialogAction.Ergebnis:
                    case eDialogAction.Manuell:
                        if (Schritt.Werte.BEM != erg.Value) Schritt.Werte.BEM = erg.Value;
                        break;
                    case eDialogAction.Leeren:
                        Schritt.Werte.BEM = String.Empty;
                        break;
                    default:
                        break;
                }
                // The step is upserted after the dialog whatever the action was, including
                // cancellation.
                await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(Schritt, false);
                Log.Debug("Bemerkung: " + Schritt.Werte.BEM);
                Log.TraceStop(nameof(BtnBemerkung_Clicked));
            });
        }

        /// <summary>
        /// Lets the user pick a symbol code; a null result means no choice, and an unchanged code
        /// is not written.
        /// </summary>
        private void cellSY_Clicked()
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                Log.TraceStart(nameof(cellSY_Clicked));

                string sy = await Symbolcode.formularSymbolcodeAuswahl.StartAsync();

                if (sy != null && Schritt.Werte.SY != sy)
                {
                    // Setting SY goes to Werte_PropertyChanged, which updates the btnSY icon if
                    // Werte raises PropertyChanged for it.
                    Schritt.Werte.SY = sy;
                    await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(Schritt, false);
                }
                Log.Debug("Symbolcode: " + Schritt.Werte.SY);
                Log.TraceStop(nameof(cellSY_Clicked));
            });
        }

        /// <summary>
        /// Offers the configured object types plus a remove button; a dismissed sheet (null) and
        /// cancel leave OA unchanged.
        /// </summary>
        private void cellOA_Clicked()
        {
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                List<NorbeTiaLT.Einstellungen.Eingabehilfen.EingabehilfenObjektArt> Objekte =
                Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.OA.ToList();
                String erg = await DisplayActionSheet(Konstanten.Texte.PunktObjektart,
                        Konstanten.Texte.AllgemeinAbbruch, Konstanten.Texte.AllgemeinEntfernen,
                        Objekte.Select(x => x.ToString()).ToArray());
                if (erg != null)
                {
                    if (erg == Konstanten.Texte.AllgemeinAbbruch) return;

                    // Any other answer, including remove, first clears OA; it is then set only if
                    // the text matches an entry's ToString. With duplicate texts the last matching
                    // entry wins, since the loop does not stop.
                    Schritt.Werte.OA = string.Empty;

                    foreach (var itm in Objekte)
                    {
                        if (erg == itm.ToString())
                        {
                            Schritt.Werte.OA = itm.OA;
                            Schritt.Dirty = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Same pattern as cellOA_Clicked for the marking type: cancel or dismiss keeps it, remove
        /// or an unmatched answer leaves ABM null, a match stores the entry's value.
        /// </summary>
        private void cellABM_Clicked()
        {
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                List<NorbeTiaLT.Einstellungen.Eingabehilfen.EingabehilfeWertBezeichnung> Objekte =
                Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.ABM.FindAll().ToList();
                String erg = await DisplayActionSheet(Konstanten.Texte.PunktAbmarkungsart,
                        Konstanten.Texte.AllgemeinAbbruch, Konstanten.Texte.AllgemeinEntfernen,
                        Objekte.Select(x => x.ToString()).ToArray());
                if (erg != null)
                {
                    if (erg == Konstanten.Texte.AllgemeinAbbruch) return;

                    Schritt.Werte.ABM = null;

                    foreach (var itm in Objekte)
                    {
                        if (erg == itm.ToString())
                        {
                            Schritt.Werte.ABM = itm.Wert;
                            Schritt.Dirty = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Same pattern for GST: remove leaves it null, a matching entry sets its value and flags
        /// the step dirty.
        /// </summary>
        private void cellGST_Clicked()
        {
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                List<NorbeTiaLT.Einstellungen.Eingabehilfen.EingabehilfeWertBezeichnung> Objekte =
                Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.GST.FindAll().ToList();
                String erg = await DisplayActionSheet(Konstanten.Texte.PunktGenaugkeitsStufeLang,
                        Konstanten.Texte.AllgemeinAbbruch, Konstanten.Texte.AllgemeinEntfernen,
                        Objekte.Select(x => x.ToString()).ToArray());
                if (erg != null)
                {
                    if (erg == Konstanten.Texte.AllgemeinAbbruch) return;

                    Schritt.Werte.GST = null;

                    foreach (var itm in Objekte)
                    {
                        if (erg == itm.ToString())
                        {
                            Schritt.Werte.GST = itm.Wert;
                            Schritt.Dirty = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Same pattern for DES; here the list of options is read before the async part starts.
        /// </summary>
        private void cellDES_Clicked()
        {
            List<NorbeTiaLT.Einstellungen.Eingabehilfen.EingabehilfeWertBezeichnung> Objekte =
            Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.DES.FindAll().ToList();
            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {

                String erg = await DisplayActionSheet(Konstanten.Texte.PunktHerkunft,
                        Konstanten.Texte.AllgemeinAbbruch, Konstanten.Texte.AllgemeinEntfernen,
                        Objekte.Select(x => x.ToString()).ToArray());
                if (erg != null)
                {
                    if (erg == Konstanten.Texte.AllgemeinAbbruch) return;

                    Schritt.Werte.DES = null;

                    foreach (var itm in Objekte)
                    {
                        if (erg == itm.ToString())
                        {
                            Schritt.Werte.DES = itm.Wert;
                            Schritt.Dirty = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The antenna height can only be edited by hand when the antenna does not define it and
        /// the global GNSS setting checked here is false; otherwise the tap does nothing.
        /// </summary>
        private void cellAH_Clicked()
        {
            if (!App.Instance.GNSSAntenne.AntennenHöheVonAntenneDefiniert
                && (Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH_Fix == false))
            {
                // The editor is bound directly to the step's Werte, so its input writes straight
                // into the step; a new GNSS_AH then recalculates Z through RechneZNeu.
                frmEingabeAntennenhöhe ah = new frmEingabeAntennenhöhe
                {
                    BindingContext = this.Schritt.Werte
                };
                // The step is flagged dirty before the modal page opens, whether or not a value is
                // later changed.
                Schritt.Dirty = true;

                JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    await Shell.Current.Navigation.PushModalAsync(new NavigationPage(ah));
                });                
            }
        }

        /// <summary>
        /// Opens the target-height editor bound to the step's Werte; unlike the antenna height it
        /// is always available, and the step is flagged dirty at once.
        /// </summary>
        private void cellSH_Clicked()
        {
            frmEingabeSollhöhe ah = new frmEingabeSollhöhe
            {
                BindingContext = this.Schritt.Werte
            };
            Schritt.Dirty = true;

            JoinableTask T = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(ah));
            });
        }

        /// <summary>
        /// Shows the further-properties table on a new page that shares this page's BindingContext,
        /// so its cells show and edit the current step.
        /// </summary>
        private void BtnSonstigeEigenschaften_Clicked()
        {
            Schritt.Dirty = true;
            GsMobileLitePage frm = new GsMobileLitePage() { BindingContext = this.BindingContext };
            frm.Title = Konstanten.Texte.PunktSonstigeEigenschaften;
            // The same tblSonstigeFelder instance built in the constructor is reused for every new
            // page created here, so its cells keep their bindings and commands.
            frm.Content = tblSonstigeFelder;

            JoinableTask t = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await Shell.Current.Navigation.PushAsync(frm, false); ;
            });
        }
    }
}
