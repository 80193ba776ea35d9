/*
 * Builds a form that edits one APN profile in place. The constructor makes the passed profile the
 * page's BindingContext. Five entry boxes are bound by property name to its Bezeichnung, APN, PIN,
 * Benutzername and Kennwort, so typed text goes straight back into that object. The check-mark
 * toolbar button only sets DialogResult to true; the caller keeps the same instance. The controls
 * sit in a stack under an optional header image, inside a scroll view.
 */
using NorbeTiaLT.Klassen;
using IXRITRA.XF.Controls;
using Serilog;
using Xamarin.Forms;
using static NorbeTiaLT.Klassen.Konstanten.Farben;
using static NorbeTiaLT.Klassen.Konstanten.Größen;
using static NorbeTiaLT.Klassen.Konstanten.Icons;
using static NorbeTiaLT.Klassen.Konstanten.Texte;

namespace NorbeTiaLT.Formular.Profil.APN
{
    /// <summary>
    /// APN-Profil-Bearbeitungsseite
    /// </summary>
    class frmAPNProfilbearbeiten : Controls.GsMobileLitePage
    {
        /// <summary>
        /// Logger tagged with this page's type, so its entries can be told apart from those of
        /// other sources.
        /// </summary>
        private ILogger Log;

        /// <summary>
        /// APN-Profil-Bearbeitungsseite
        /// </summary>
        /// <param name="p"></param>
        public frmAPNProfilbearbeiten(NorbeTia.Treiber.Zugangsprofile.APNProfil p)
        {
            Log = App.Log.ForContext<frmAPNProfilbearbeiten>();
            // The entry boxes get no BindingContext of their own. They inherit this profile once
            // the layout becomes the page's content at the end of the constructor, so every
            // binding below resolves against p.
            this.BindingContext = p;

            // Bezeichung setzten
            Log.Information("Starte APN Profil bearbeiten.");
            Title = APNProfilBearbeitenTitel;

            // Ok-Tool-Button
            ToolbarItems.Add(new ToolbarItem(string.Empty, (string)Haken.Hell, () => DialogResult = true));

            // Layout-Controls: Header-Image, Labels und Entry-Boxen
            var ll = new StackLayout();
            // The header image is always added but only shown when HeaderGrafikVerwenden returns
            // true, so the labels and boxes keep the same order either way.
            ll.Children.Add(new Image() { Source = HeaderProfilsammlung, IsVisible = Klassen.Funktionen.HeaderGrafikVerwenden() });

            // Lable und EntryBox für Profilname
            ll.Children.Add(new GsLabel() { TextColor = TextFarbeHell, Text = LabelBezeichnung, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label)), Margin = new Thickness(Spacing, 0, Spacing, 0) });
            // TabIndex 0 to 4 and ReturnType Next on the first four boxes move focus down the form
            // in field order; the last box, Kennwort, uses Default because no field follows it.
            var txt = new GsEntryBox() { Margin = MarginLinksRechtsUnten, TextColor = TextFarbeHell, TabIndex = 0, ReturnType = ReturnType.Next };
            // nameof ties the binding path to the APNProfil property, so a renamed property
            // changes the path too. Entry.Text binds both ways by default, so typing changes p at
            // once.
            txt.SetBinding(Entry.TextProperty, nameof(NorbeTia.Treiber.Zugangsprofile.APNProfil.Bezeichnung));
            ll.Children.Add(txt);

            // Lable und EntryBox für AP Name
            ll.Children.Add(new GsLabel() { TextColor = TextFarbeHell, Text = APNProfilBearbeitenLblAPN, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label)), Margin = new Thickness(Spacing, 0, Spacing, 0) });
            // The txt variable is reused for each box; each SetBinding and Add happens before it
            // is reassigned, so every box keeps its own binding.
            txt = new GsEntryBox() { Margin = MarginLinksRechtsUnten, TextColor = TextFarbeHell, PlaceholderColor = TextFarbeHell, TabIndex = 1, ReturnType = ReturnType.Next };
            txt.SetBinding(Entry.TextProperty, nameof(NorbeTia.Treiber.Zugangsprofile.APNProfil.APN));
            ll.Children.Add(txt);

            // Lable und EntryBox für PIN
            ll.Children.Add(new GsLabel() { TextColor = TextFarbeHell, Text = APNProfilBearbeitenLblPIN, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label)), Margin = new Thickness(Spacing, 0, Spacing, 0) });
            txt = new GsEntryBox() { Margin = MarginLinksRechtsUnten, TextColor = TextFarbeHell, PlaceholderColor = TextFarbeHell, TabIndex = 2, ReturnType = ReturnType.Next };
            txt.SetBinding(Entry.TextProperty, nameof(NorbeTia.Treiber.Zugangsprofile.APNProfil.PIN));
            ll.Children.Add(txt);

            // Lable und EntryBox für Benutzername
            ll.Children.Add(new GsLabel() { TextColor = TextFarbeHell, Text = APNProfilBearbeitenLblBenutzername, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label)), Margin = new Thickness(Spacing, 0, Spacing, 0) });
            txt = new GsEntryBox() { Margin = MarginLinksRechtsUnten, TextColor = TextFarbeHell, PlaceholderColor = TextFarbeHell, TabIndex = 3, ReturnType = ReturnType.Next };
            txt.SetBinding(Entry.TextProperty, nameof(NorbeTia.Treiber.Zugangsprofile.APNProfil.Benutzername));
            ll.Children.Add(txt);

            // Lable und EntryBox für Kennwort
            ll.Children.Add(new GsLabel() { TextColor = TextFarbeHell, Text = APNProfilBearbeitenLblKennwort, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label)), Margin = new Thickness(Spacing, 0, Spacing, 0) });
            txt = new GsEntryBox() { Margin = MarginLinksRechtsUnten, TextColor = TextFarbeHell, PlaceholderColor = TextFarbeHell, TabIndex = 4, ReturnType = ReturnType.Default };
            txt.SetBinding(Entry.TextProperty, nameof(NorbeTia.Treiber.Zugangsprofile.APNProfil.Kennwort));
            ll.Children.Add(txt);
            // The ScrollView lets the header, five labels and five boxes scroll when they are
            // taller than the screen.
            Content = new ScrollView() { Content = ll };
        }

        /// <summary>
        /// Replaces every comma by a dot. No field is attached to it: the password keeps its commas.
        /// Writing Text raises TextChanged again, but the second pass finds no comma and leaves
        /// the text as it is. A null Text would throw here.
        /// </summary>
        private void Txt_IP_TextChanged(object sender, TextChangedEventArgs e) => ((GsEntryBox)sender).Text = ((GsEntryBox)sender).Text.Replace(",", ".");
    }
}
