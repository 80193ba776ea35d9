/*
 * Lets the user enter the GNSS antenna height in metres for the BerechnungsschrittWerte passed as
 * BindingContext, on a modal page. When the context is set, the editor is filled from GNSS_AH, or
 * from the settings default if GNSS_AH is null. Save, cancel and any other way of leaving the page
 * all write GNSS_AH through Antennenhöhe(). That method parses the editor text and falls back to
 * the settings default when the text cannot be parsed. Save and cancel then pop the modal page.
 */
using NorbeTiaLT.Controls;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using Microsoft.VisualStudio.Threading;
using System;
using Xamarin.Forms;

namespace NorbeTiaLT
{
    internal class frmEingabeAntennenhöhe : GsMobileLitePage
    {
        /// <summary>
        /// Value shown when the context was set, either GNSS_AH or the settings default. Cancel
        /// puts it back into the editor so that the write in OnDisappearing stores it again.
        /// </summary>
        private decimal? Standard;
        private Editor txtAntennenhöhe;

        public frmEingabeAntennenhöhe()
        {
            Title = "Wie hoch ist Ihre Antenne?";
            // Rows are the label, the editor, the two buttons side by side, and a star row that
            // takes the remaining height. The two columns share the width equally.
            var Layout = new Grid()
            {
                RowDefinitions =
                                {
                                    new RowDefinition { Height = GridLength.Auto },
                                    new RowDefinition { Height = GridLength.Auto },
                                    new RowDefinition { Height = GridLength.Auto },
                                    new RowDefinition { Height = GridLength.Star },
                                },
                ColumnDefinitions =
                                {
                                    new ColumnDefinition { },
                                    new ColumnDefinition { },
                                },
            };

            var lblHöhe = new GsLabel() { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Text = "Höhe in Meter" };
            lblHöhe.TextColor = Farben.TextFarbeHell;
            Layout.Children.Add(lblHöhe);
            Grid.SetColumnSpan(lblHöhe, 2);

            txtAntennenhöhe = new Editor() { Keyboard = Keyboard.Numeric };
            txtAntennenhöhe.TextColor = Farben.TextFarbeHell;
            txtAntennenhöhe.BackgroundColor = Farben.ControlHintergrundfarbe;
            txtAntennenhöhe.PlaceholderColor = Farben.TextFarbeHell;
            Layout.Children.Add(txtAntennenhöhe);
            Grid.SetColumnSpan(txtAntennenhöhe, 2);
            Grid.SetRow(txtAntennenhöhe, 1);

            var btnSpeichern = new GsMobileButton(Farben.ControlHintergrundfarbe, NamedSize.Small);
            btnSpeichern.Clicked += BtnSpeichern_Clicked;
            btnSpeichern.HeightRequest = Größen.StandardButton;
            btnSpeichern.Icon = Icons.Haken.Hell;
            Layout.Children.Add(btnSpeichern);
            Grid.SetRow(btnSpeichern, 2);

            var btnAbbruch = new GsMobileButton(Farben.ControlHintergrundfarbe, NamedSize.Small);
            btnAbbruch.HeightRequest = Größen.StandardButton;
            btnAbbruch.Icon = Icons.Close.Hell;
            btnAbbruch.Clicked += BtnAbbruch_Clicked;
            Layout.Children.Add(btnAbbruch);
            Grid.SetRow(btnAbbruch, 2);
            Grid.SetColumn(btnAbbruch, 1);

            Content = Layout;

            BindingContextChanged += FrmEingabeAntennenhöhe_BindingContextChanged;
        }

        private void BtnAbbruch_Clicked(object sender, EventArgs e)
        {
            // The reset is needed because popping runs OnDisappearing, which parses this text into
            // GNSS_AH. Standard.ToString() has no format, so 1.5 appears as "1.5" instead of
            // "1.500", but both parse to the same value.
            txtAntennenhöhe.Text = Standard.ToString();

            JoinableTask task = Konstanten.JoinableTaskFactory.RunAsync(async () =>

            {
                await Shell.Current.Navigation.PopModalAsync();
            });
        }

        private void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            // The assignment runs inside the task, before the pop. OnDisappearing then writes the
            // same parsed value a second time.
            JoinableTask task = Konstanten.JoinableTaskFactory.RunAsync(async () =>

            {
                (this.BindingContext as NorbeTia.Datenbank.Projekt.BerechnungsschrittWerte).GNSS_AH = Antennenhöhe();

                await Shell.Current.Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// Lädt die Standard-Antennenhöhe aus den Einstellungen
        /// </summary>
        private decimal GetStandardAntennenHöhe()
        {
            // The default comes from the RH entry marked Standard with Art Antennenhöhe. Its Höhe is used
            // as is.
            Einstellungen.Eingabehilfen.Eingabehilfe_RH_AH eingabehilfe =
                NorbeTiaLT.Klassen.Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.RH.FindOne
                (x => x.Standard == true &&
                x.Art == Einstellungen.Eingabehilfen.Eingabehilfe_RH_AH.eArt.Antennenhöhe);

            decimal höhe =
                eingabehilfe.Höhe;

            return höhe;
        }

        /// <summary>
        /// This runs on save, on cancel and on any other dismissal, and Antennenhöhe() always
        /// returns a number. An empty or invalid entry is therefore stored as the settings default.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            (this.BindingContext as NorbeTia.Datenbank.Projekt.BerechnungsschrittWerte).GNSS_AH
                = Antennenhöhe();
        }

        /// <summary>
        /// decimal.TryParse uses the current culture with group separators allowed. The N3 text
        /// written when the context changes, such as "1,234.500" in en-US, therefore parses back to
        /// 1234.5. Text like "" or "abc" yields the settings default.
        /// </summary>
        public decimal Antennenhöhe()
        {
            decimal höhe;
            if (!decimal.TryParse(txtAntennenhöhe.Text, out höhe))
            {
                höhe = GetStandardAntennenHöhe();
            }
            return höhe;
        }

        private void TxtAntennenhöhe_Completed(object sender, EventArgs e)
        {
            BtnSpeichern_Clicked(null, null);
        }

        private void FrmEingabeAntennenhöhe_BindingContextChanged(object sender, EventArgs e)
        {
            // BindingContext must be a BerechnungsschrittWerte; with any other type the as-cast
            // gives null and the property access throws. N3 shows three decimals, e.g. 1.5 becomes
            // "1.500".
            Standard = (this.BindingContext as NorbeTia.Datenbank.Projekt.BerechnungsschrittWerte).GNSS_AH;
            if (Standard != null)
                txtAntennenhöhe.Text = Standard.Value.ToString("N3");
            else
            {
                Standard = GetStandardAntennenHöhe();
                txtAntennenhöhe.Text = Standard.Value.ToString("N3");
            }
        }
    }
}
