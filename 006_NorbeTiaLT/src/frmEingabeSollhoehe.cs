/*
 * Lets the user enter the target height SH of the BerechnungsschrittWerte passed as
 * BindingContext, on a modal page. Unlike the antenna height page, the value may be null. The
 * editor is filled from SH without formatting, and SollHöhe() returns null for empty or
 * unparseable text instead of a default. Save writes SH and pops the page, and cancel restores the
 * original text before popping. OnDisappearing always writes SH from the editor, so the text
 * present at close decides the stored value.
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
    internal class frmEingabeSollhöhe : GsMobileLitePage
    {
        /// <summary>
        /// SH as read when the context was set; it may be null.
        /// </summary>
        private decimal? Standard;
        private Editor txtAntennenhöhe;

        public frmEingabeSollhöhe()
        {
            Title = "Wie hoch ist Ihre Sollhöhe?";

            // Rows are the label, the editor, the buttons side by side, and a star row that fills
            // the rest of the height.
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
            btnAbbruch.Icon = Icons.Bearbeiten.Dunkel;
            btnAbbruch.Clicked += BtnAbbruch_Clicked;
            Layout.Children.Add(btnAbbruch);
            Grid.SetRow(btnAbbruch, 2);
            Grid.SetColumn(btnAbbruch, 1);

            Content = Layout;

            BindingContextChanged += FrmEingabeAntennenhöhe_BindingContextChanged;
        }

        private void BtnAbbruch_Clicked(object sender, EventArgs e)
        {
            // For a null Standard, ToString() on the nullable gives an empty string. SollHöhe()
            // turns that back into null when OnDisappearing writes SH.
            txtAntennenhöhe.Text = Standard.ToString();

            JoinableTask task = Konstanten.JoinableTaskFactory.RunAsync(async () =>

            {
                await Shell.Current.Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// SH is written synchronously before the pop task starts. The OnDisappearing run caused by
        /// the pop then writes the same value again.
        /// </summary>
        private void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            (this.BindingContext as NorbeTia.Datenbank.Projekt.BerechnungsschrittWerte).SH
                  = SollHöhe();

            JoinableTask task = Konstanten.JoinableTaskFactory.RunAsync(async () =>

            {
                await Shell.Current.Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// Runs on save, on cancel and on any other dismissal. Clearing the editor stores null in
        /// SH.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            (this.BindingContext as NorbeTia.Datenbank.Projekt.BerechnungsschrittWerte).SH
                = SollHöhe();
        }

        /// <summary>
        /// For example, "2.75" gives 2.75 in a culture with a dot decimal separator, while "" or
        /// "x" gives null.
        /// </summary>
        public decimal? SollHöhe()
        {
            decimal höhe;
            if (!decimal.TryParse(txtAntennenhöhe.Text, out höhe))
            {
                return null;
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
            // gives null and reading SH throws.
            Standard = (this.BindingContext as NorbeTia.Datenbank.Projekt.BerechnungsschrittWerte).SH;
            if (Standard is null)
                Standard = null;

            // Shown in full, so closing without an edit keeps the value (a null SH stays null).
            txtAntennenhöhe.Text = Standard?.ToString();
        }
    }
}
