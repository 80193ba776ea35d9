/*
 * Shows a popup with the properties of the line sketch bound as BindingContext: its length or
 * perimeter, its area and the number of complete segments. It also offers buttons to close, stake
 * out, form an area, and save or delete. Whenever the popup is shown or gets a new context,
 * CheckSkizzenEigenschaften reads the sketch and decides which rows and buttons are visible and
 * what the save/delete button says. The button handlers cast BindingContext to
 * GrafikBasisLinienSkizze, run their work through Konstanten.JoinableTaskFactory and close the
 * popup. The delete prompt relies on ObjektArt, which only CheckSkizzenEigenschaften sets.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using Microsoft.VisualStudio.Threading;
using System;
using System.Linq;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung
{
    public class PopupSkizzenFläche : GsPopup
    {

        private Grid gridMain;
        private GsMobileButton btnSpeichernLöschen;
        private GsMobileButton btnSchließen;
        private GsMobileButton btnAbstecken;
        private RowDefinition rowAbsteckung;
        private GsMobileButton btnFlächeBilden;


        private GsLabel lblFlächenInhalt2;
        private GsLabel lblUmfang2;
        private GsLabel lblAnzahlKnicke2;
        private GsLabel lblFlächenInhalt1;
        private GsLabel lblUmfang1;
        private GsLabel lblAnzahlKnicke1;
        private GsLabel lblÜberschrift;
        private Grid gridFläche;
        private Grid gridUmfang;
        private Grid gridSegmente;

        /// <summary>
        /// Returns this instance, so the handlers and lambdas call Close and Show through it.
        /// </summary>
        private GsPopup Popup { get => this; }
        private GsMobileLiteFrame pnlMain = new GsMobileLiteFrame();
        private Serilog.ILogger Log = App.Log.ForContext<PopupSkizzenFläche>();
        /// <summary>
        /// Holds "Fläche" or "Linie" once CheckSkizzenEigenschaften has run, and stays empty before
        /// that. The delete prompt in Speichern would then start with an empty noun.
        /// </summary>
        string ObjektArt = "";

        public PopupSkizzenFläche() : base(16, 16)
        {
            #region UI
            Margin = 5.0;
            pnlMain.Padding = new Thickness(5, 5, 5, 0);

            CornerRadius = 5;
            pnlMain.BackgroundColor = Farben.FensterHintergrundfarbe;

            gridMain = new Grid() { BackgroundColor = Farben.FensterHintergrundfarbe };
            gridMain.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridMain.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            gridMain.RowDefinitions.Add(new RowDefinition { Height = Größen.KleinerButton });//00
            gridMain.RowDefinitions.Add(new RowDefinition { Height = Größen.KleinerButton });//01
            rowAbsteckung =  new RowDefinition() { Height = Größen.KleinerButton };
            gridMain.RowDefinitions.Add(rowAbsteckung);//02
            gridMain.RowDefinitions.Add(new RowDefinition { Height = Größen.KleinerButton });
            lblÜberschrift = new GsLabel() { Text = "Eigenschaften", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(GsLabel)), TextColor = Farben.TextFarbeHell, HorizontalOptions=LayoutOptions.Center,VerticalOptions=LayoutOptions.Center };
            gridMain.Children.Add (lblÜberschrift, 0, 0);

            // The close button sits in column 1 next to the heading. Its Auto width sizes that
            // column, and column 0 takes the rest.
            btnSchließen = new GsMobileButton { IconColor = Farben.Blau, TextColor = Farben.Blau, BorderColor = Color.Transparent, BackgroundColor = pnlMain.BackgroundColor, Text = "schließen", CornerRadius = Größen.CornerRadius, Padding = 5, HorizontalOptions = LayoutOptions.Center, Command = new Command(() => { Popup.Close(); }) };
            gridMain.Children.Add (btnSchließen, 1, 0);

            lblFlächenInhalt1 = new GsLabel() { Text = "Fläche" };
            lblFlächenInhalt2 = new GsLabel();
            // Each property row is a two-column grid from ErstelleEintrag. It spans both main
            // columns, so its value label can reach the right edge of the popup.
            gridFläche = ErstelleEintrag(lblFlächenInhalt1, lblFlächenInhalt2);
            gridMain.Children.Add(gridFläche, 0, 1);
            Grid.SetColumnSpan(gridFläche, 2);
            lblUmfang1 = new GsLabel() { Text = "Umfang" };
            lblUmfang2 = new GsLabel();
            gridUmfang = ErstelleEintrag(lblUmfang1, lblUmfang2);
            gridMain.Children.Add(gridUmfang, 0, 2);
            Grid.SetColumnSpan(gridUmfang, 2);

            lblAnzahlKnicke1 = new GsLabel() { Text = "Anzahl Segmente" };
            lblAnzahlKnicke2 = new GsLabel();
            gridSegmente = ErstelleEintrag(lblAnzahlKnicke1, lblAnzahlKnicke2);
            gridMain.Children.Add(gridSegmente, 0, 3);
            Grid.SetColumnSpan(gridSegmente, 2);

            btnAbstecken = new GsMobileButton(Farben.AkzentFarbe, NamedSize.Medium) { CornerRadius = Größen.CornerRadius, Text = "abstecken", Margin = new Thickness(0, 0, 0, 0), HeightRequest = Größen.GroßerButton, VerticalOptions = LayoutOptions.Center };
            btnAbstecken.Clicked += BtnAbstecken_Clicked;
            gridMain.Children.Add(btnAbstecken, 0, 4);
            Grid.SetColumnSpan(btnAbstecken, 2);
       
            // This button shares the cell in row 4 with btnAbstecken. CheckSkizzenEigenschaften
            // makes at most one of the two visible, so they never show on top of each other.
            btnFlächeBilden = new GsMobileButton(Farben.AkzentFarbe, NamedSize.Medium) { CornerRadius = Größen.CornerRadius, Text = "Fläche bilden", Margin = new Thickness(0, 0, 0, 0), HeightRequest = Größen.GroßerButton, VerticalOptions = LayoutOptions.Center };
            btnFlächeBilden.Clicked += BtnFlächeBilden_Clicked;
            gridMain.Children.Add(btnFlächeBilden, 0, 4);
            Grid.SetColumnSpan(btnFlächeBilden, 2);

            // Starts with a generic save text. CheckSkizzenEigenschaften later replaces the text
            // and color depending on whether the sketch has an ID.
            btnSpeichernLöschen = new GsMobileButton(Farben.Grün, NamedSize.Medium) { CornerRadius = Größen.CornerRadius, Text = Texte.PunktPunktSpeichern, Margin = new Thickness(0, 0, 0, 0), HeightRequest = Größen.GroßerButton, VerticalOptions = LayoutOptions.Center, TextColor = Farben.TextFarbeHell };
            btnSpeichernLöschen.Clicked += BtnSpeichern_Clicked;
            gridMain.Children.Add(btnSpeichernLöschen, 0, 5);
            Grid.SetColumnSpan(btnSpeichernLöschen, 2);

            pnlMain.Content = gridMain;
            Content = pnlMain;
            #endregion
        }

        /// <summary>
        /// Hides the base Show rather than overriding it, so only calls through a
        /// PopupSkizzenFläche reference refresh the properties. The null check lets the popup open
        /// before a sketch is bound.
        /// </summary>
        public new void Show()
        {
            base.Show();
            if (BindingContext != null)
            {
                CheckSkizzenEigenschaften();
            }
        }

        #region Events
        /// <summary>
        /// Calls FlächeBilden on the bound sketch, then refreshes so the heading, the visible rows
        /// and the buttons match the sketch's new state.
        /// </summary>
        private void BtnFlächeBilden_Clicked(object sender, EventArgs e)
        {
            GrafikBasisLinienSkizze Skizze = (GrafikBasisLinienSkizze)BindingContext;
            Skizze.FlächeBilden();
            CheckSkizzenEigenschaften();
        }

        private void BtnAbstecken_Clicked(object sender, EventArgs e)
        {
            Log.TraceStart(nameof(BtnAbstecken_Clicked));

            // The task is started and not awaited, so the click handler returns at once.
            var task = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {

                GrafikBasisLinienSkizze Skizze = (GrafikBasisLinienSkizze)this.BindingContext;
                // ID 0 means the sketch has not been stored yet, so it is saved before staking
                // out. Speichern starts its own task and returns without waiting for that save.
                if (Skizze.ID == 0)
                {
                    Speichern();
                }
                Popup.Close();


                FormularKarte.Current.LinieAbstecken((GrafikBasisLinienSkizze)this.BindingContext);
            });
        }

        /// <summary>
        /// Builds one caption/value entry. It has two equal star columns (4* and 4*, so half each),
        /// a content row, and a row of height 1 that holds a divider across both columns. The
        /// caption gets a medium font, and the value is right-aligned.
        /// </summary>
        private Grid ErstelleEintrag(GsLabel lbl1, GsLabel lbl2)
        {
            var erg = new Grid();

            erg.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            erg.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            erg.RowDefinitions.Add(new RowDefinition());
            erg.RowDefinitions.Add(new RowDefinition() { Height = 1 });

            lbl1.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(GsLabel));
            lbl1.TextColor = Farben.TextFarbeHell;
            erg.Children.Add(lbl1, 0, 0);

            // FontFamily is assigned after SetFont, so CascadiaCode is the family that stays on
            // the value label.
            lbl2.SetFont(IXRITRA.XF.Controls.eFont.CourierBold24, NamedSize.Medium);
            lbl2.FontFamily = "CascadiaCode";
            lbl2.TextColor = Farben.TextFarbeHell;
            lbl2.HorizontalOptions = LayoutOptions.EndAndExpand;
            erg.Children.Add(lbl2, 1, 0);

            // A label with only a background color and height 1 is drawn as the divider under each
            // entry.
            GsLabel line = new GsLabel() { BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe2, HeightRequest = 1 };
            erg.Children.Add(line, 0, 1);
            Grid.SetColumnSpan(line, 2);
            return erg;
        }
        /// <summary>
        /// The same button saves a new sketch or deletes a stored one. Speichern decides which by
        /// ID and closes the popup itself where needed.
        /// </summary>
        private void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            Log.TraceStart(nameof(BtnSpeichern_Clicked));

            var task = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {

                Speichern();
                Popup.Close();
            });
        }
        /// <summary>
        /// ID 0 means not yet stored, and the sketch is saved without asking. Any other ID asks for
        /// confirmation using ObjektArt, e.g. "Linie wirklich löschen?". It deletes only on OK, and
        /// nothing is deleted on Abbruch.
        /// </summary>
        void Speichern()
        {
            Log.TraceStart(nameof(Speichern));
            var task = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {

                GrafikBasisLinienSkizze Skizze = (GrafikBasisLinienSkizze)this.BindingContext;
                if (Skizze.ID == 0)
                {
                    await Skizze.SpeichernAsync();
                    Popup.Close();

                }
                else
                {
                    bool erg = await FormularKarte.Current.DisplayAlert("", $"{ObjektArt} wirklich löschen?", "OK", "Abbruch");
                    if (erg)
                    {
                        await Skizze.LöschenAsync();
                        Popup.Close();

                    }

                }
            });
        }
        /// <summary>
        /// Passes the new context on to the inner frame so bindings inside it see the sketch too.
        /// The exact-type check refreshes only for GrafikBasisLinienSkizze itself, so a null
        /// context or a subclass leaves the labels as they were.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            pnlMain.BindingContext = BindingContext;

            Log.TraceStart(nameof(OnBindingContextChanged));
            if (BindingContext?.GetType() == typeof(GrafikBasisLinienSkizze))
            {
                CheckSkizzenEigenschaften();
            }

            Log.TraceStop(nameof(OnBindingContextChanged));
        }
        /// <summary>
        /// Fills the three value labels from the bound sketch and picks the layout. Only complete
        /// segments are counted, so a trailing segment that still lacks P2 is left out. For an open
        /// sketch, 1 complete segment shows Länge and abstecken, 3 show Fläche bilden instead, and
        /// 0 show neither. A closed sketch shows area and perimeter and hides both buttons.
        /// </summary>
        private void CheckSkizzenEigenschaften()
        {
            var Grafik = (GrafikBasisLinienSkizze)BindingContext;
            var Segmente = Grafik.Segemente.Where(X => X.IstVollständig).Count();
            // The values use the default double ToString, so they follow the current culture's
            // decimal separator and have no fixed number of decimals.
            lblUmfang2.Text = Grafik.GetUmfang().ToString() + "m";
            lblFlächenInhalt2.Text = Grafik.GetArea().ToString() + "m²";


            lblAnzahlKnicke2.Text = Segmente.ToString() + " Seg.";

            bool IstGeschlossen = Grafik.IstSkizzeGeschlossen();
            if (IstGeschlossen)
            {
                btnAbstecken.IsVisible = false;
                btnFlächeBilden.IsVisible = false;
                lblÜberschrift.Text = "Flächen-Eigenschaft";
                gridFläche.IsVisible = true;
                gridUmfang.IsVisible = true;
                lblUmfang1.Text = "Umfang";
            }
            else
            {
                lblÜberschrift.Text = "Linien-Eigenschaft";
                gridFläche.IsVisible = false;
                gridUmfang.IsVisible = true;
                lblUmfang1.Text = "Länge";

                if (Segmente == 1)
                {
                    btnAbstecken.IsVisible = true;
                    btnFlächeBilden.IsVisible = false;
                }
                else if (Segmente > 1)
                {
                    btnAbstecken.IsVisible = false;
                    btnFlächeBilden.IsVisible = true;
                }
                else
                {
                    btnAbstecken.IsVisible = false;
                    btnFlächeBilden.IsVisible = false;
                }
            }
            // ObjektArt is set here for the button text below and for the later delete prompt in
            // Speichern.
            ObjektArt = IstGeschlossen ? "Fläche" : "Linie";
            // ID 0 marks an unsaved sketch and gets a green save button. Any other ID gets a red
            // delete button.
            if (Grafik.ID == 0)
            {

                btnSpeichernLöschen.Text = $"{ObjektArt} speichern";
                btnSpeichernLöschen.BackgroundColor = Farben.Grün;
            }
            else
            {
                btnSpeichernLöschen.Text = $"{ObjektArt} löschen";
                btnSpeichernLöschen.BackgroundColor = Farben.Rot;
            }
        }

        private void Frm_Disappearing(object sender, EventArgs e)
        {
            Popup.Show();
        }
        #endregion
    }

}
