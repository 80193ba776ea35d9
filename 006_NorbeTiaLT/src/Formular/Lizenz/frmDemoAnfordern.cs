/*
 * Collects an office name and an email address for a demo license request, checks both on the
 * device, then sends them to the license client along with the installation ID. Both entries trim
 * their text when they lose focus. Pressing Send on the email keyboard runs the same handler as
 * the request button. The handler runs asynchronously and disables the button while it works; each
 * validation failure turns it back on, and so does the end of a server reply. On success, the
 * returned serial number is stored in Produktschlüssel and DialogResult is set to true; on
 * failure, the server's description is shown in an alert.
 */
using System;
using System.Text.RegularExpressions;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Klassen;
using IXRITRA.Funktionen.WebApi.Lizenz;
using IXRITRA.Funktionen.WebApi.Lizenz.Austausch;
using IXRITRA.Funktionen.WebApi.Lizenz.Datenbank;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using Serilog;
using Xamarin.Forms;
using static NorbeTiaLT.Klassen.Konstanten;

namespace NorbeTiaLT.Formular.Lizenz
{
    internal class frmDemoAnfordern : GsMobileLitePage
    {
        ILogger Log = App.Log.ForContext<frmDemoAnfordern>();

        /// <summary>
        /// Holds the serial number from a successful demo request; it stays null until then and can
        /// only be assigned from within this page.
        /// </summary>
        public string Produktschlüssel { get; private set; }

        const string EmailRegEx = @"^(([^\.,]{1,1})[A-Za-zäöüßÄÖÜ0-9.!#$%&'*+\-/=?^_`{|}~]*([^\.@,]{1,1})|([^\.,]{1,1}))@[^\.@,][A-Za-zäöüßÄÖÜ0-9.!#$%&'*+\-/=?^_`{|}~]+\.([a-zA-Z]{2,})$";


        /// <summary>
        /// These three controls are created in BuildView, which the constructor calls, so the event
        /// handlers and OnAppearing can rely on them being set.
        /// </summary>
        GsEntryBox txtBüroname;
        GsEntryBox txtEmail;
        GsMobileButton btnAnfordern;

        public frmDemoAnfordern()
        {
            Log.Information("DEMOAnfrage starten");
            BuildView();
        }

        private void BuildView()
        {
            Title = Texte.LizenzDemoAnfrage;

            var layout = new FlexLayout
            {
                Direction = FlexDirection.Column,
                Wrap = FlexWrap.NoWrap,
                JustifyContent = FlexJustify.Start,
                AlignItems = FlexAlignItems.Stretch,
                AlignContent = FlexAlignContent.Stretch
            };
            var image = new Image();
            image.Source = Icons.HeaderAppAktivieren;
            layout.Children.Add(image);
            // The header image is always added to the layout and only its visibility follows the
            // setting, so the position of every later child stays the same.
            image.IsVisible = Funktionen.HeaderGrafikVerwenden();
            var lblAnleitung = new GsMobileLiteLabel(Texte.LizenzDemoAnfrage2, NamedSize.Medium)
            {
                Margin = Größen.MarginLinksRechtsObenUnten,
            };
            layout.Children.Add(lblAnleitung);
            txtBüroname = new GsEntryBox()
            {
                PlaceholderColor = Farben.TextFarbeHell,
                Placeholder = Texte.LizenzDemoBüro,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = Größen.StandardRowHeight,
                Margin = Größen.MarginLinksRechtsUnten,
                TextColor = Farben.TextFarbeHell,
                ReturnType = ReturnType.Next,
                TabIndex = 0,

            };
            txtBüroname.Unfocused += Büroname_Unfocused;

            // Its Send key calls Anfordern_Clicked with a null sender, so the handler must not
            // depend on its sender argument.
            txtEmail = new GsEntryBox()
            {
                PlaceholderColor = Farben.TextFarbeHell,
                Placeholder = Texte.LizenzDemoEmail,
                Keyboard = Keyboard.Email,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = Größen.StandardRowHeight,
                Margin = Größen.MarginLinksRechtsUnten,
                TextTransform = TextTransform.Lowercase,
                TextColor = Farben.TextFarbeHell,
                ReturnType = ReturnType.Send,
                TabIndex = 1,
                ReturnCommand = new Command(() => { Anfordern_Clicked(null, new EventArgs()); })
            };
            txtEmail.Unfocused += Email_Unfocused;

            layout.Children.Add(txtBüroname);
            layout.Children.Add(txtEmail);


            btnAnfordern = new GsMobileButton()
            {
                HeightRequest = Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Farben.AkzentFarbe,
                TextColor = Farben.TextFarbeDunkel,
                Text = Texte.LizenzDemoStart,
                Margin = new Thickness(Größen.Spacing, 25, Größen.Spacing, 0),
                TabIndex = 2,
            };
            btnAnfordern.Clicked += Anfordern_Clicked;
            layout.Children.Add(btnAnfordern);
            Content = layout;
        }

        private void Büroname_Unfocused(object sender, FocusEventArgs e)
        {
            // Trims the entry's text when the field loses focus.
            if (sender != null && sender.GetType() == typeof(GsEntryBox))
            {
                GsEntryBox txt = (GsEntryBox)sender;
                txt.Text = txt.Text.Trim();
            }
        }

        private void Email_Unfocused(object sender, FocusEventArgs e)
        {
            // The exact-type check passes over a null sender and also over any subclass of
            // GsEntryBox; Büroname_Unfocused applies the same rule.
            if (sender != null && sender.GetType() == typeof(GsEntryBox))
            {
                GsEntryBox txt = (GsEntryBox)sender;
                txt.Text = txt.Text.Trim();
            }
        }

        /// <summary>
        /// Hands the work to the joinable task factory and discards the task, so the click returns
        /// at once while validation, the network call and any alerts continue asynchronously.
        /// </summary>
        private void Anfordern_Clicked(object sender, EventArgs e)
        {
            _ = Klassen.Konstanten.JoinableTaskFactory.RunAsync(async () =>
              {
                  Log.Information("Anfordern_Clicked");

                  // The using declaration disposes the progress form when the async block ends,
                  // whichever return path is taken.
                  using var frmp = new frmProgress();
                  frmp.Titel = Texte.AllgemeinBitteWarten;
                  // Disabling first blocks a second request while this one is pending; each early
                  // return below re-enables the button before leaving.
                  btnAnfordern.IsEnabled = false;

                  if (string.IsNullOrWhiteSpace(txtBüroname.Text))
                  {
                      Log.Information("Keine Bürobezeichnung eingegeben");
                      await DisplayAlert(string.Empty, Texte.LizenzDemoFehlerKeineBürobezeichnung, Texte.AllgemeinOK);
                      txtBüroname.Focus();
                      btnAnfordern.IsEnabled = true;
                      return;
                  }
                  var EmailTester = new Regex(EmailRegEx);
                  // Whitespace-only input is rejected before the pattern runs; otherwise the
                  // trimmed text is tested, and that same trimmed text goes into the request.
                  if (string.IsNullOrWhiteSpace(txtEmail.Text) || !EmailTester.IsMatch(txtEmail.Text.Trim()))
                  {
                      Log.Information("Keine gültige E-Mailadresse eingegeben");
                      await DisplayAlert(string.Empty, Texte.LizenzDemoFehlerKeineEmailadresseEingegeben, Texte.AllgemeinOK);
                      txtEmail.Focus();
                      btnAnfordern.IsEnabled = true;
                      return;
                  }
                  //Anfrage erstellen
                  NeuerDemoKundeAnfrage Anfrage = new()
                  {
                      email = txtEmail.Text.Trim(),
                      name = txtBüroname.Text.Trim(),
                      Fingerprint = Anwendung.InstallationsID(),
                      ProgrammId = Seriennummer.eProgrammId.NorbeTiaLite
                  };
                  // A new client is made for each request; the request carries the trimmed inputs,
                  // the installation ID and the fixed program ID.
                  LizenzClient client = new();
                  Log.Information("DEMO Anfrage wird gestartet");
                  NeuerDemoKundeResult Result = await client.GetDemoAsync(Anfrage);
                  // Only a successful result stores the key and sets DialogResult; the failure
                  // branch closes the progress form first, then shows Result.Beschreibung under
                  // the activation-error title.
                  if (Result.Erfolg)
                  {
                      Log.Information("DEMO Abfrage erfolgreichen");
                      Log.Debug("Produktschlüssel erhalten");
                      Produktschlüssel = Result.SN;
                      // Produktschlüssel is assigned before DialogResult, so the key is already in
                      // place when the result changes.
                      base.DialogResult = true;
                  }
                  else
                  {
                      frmp.Close();
                      Log.Information("Aktivierungsfehler");
                      await DisplayAlert(Texte.LizenzDemoAktivierungsfehler, Result.Beschreibung, Texte.AllgemeinOK);
                  }
                  btnAnfordern.IsEnabled = true;

              });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Puts the cursor in the office-name field each time the page appears, in line with
            // its TabIndex of 0.
            _ = txtBüroname.Focus();
        }
    }
}
