/*
 * Shows a popup asking for the "access to all files" permission. It sets the dialog result to
 * false when the user declines and to true as soon as the permission is found to be present. The
 * check runs once at construction, so a permission that is already granted resolves the dialog
 * immediately. It runs again every time the app resumes while the popup is open. The grant button
 * only triggers the request and does not wait for an answer; the outcome is picked up by that
 * resume check. The resume handler is attached on Opening and detached on Closed, so it lives only
 * as long as the popup is shown.
 */
using System;
using System.ComponentModel;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Klassen;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.Berechtigungen
{
    class ctrlZugriffAlleDateien : GsPopup
    {
        GsMobileLiteFrame pnlMain = new GsMobileLiteFrame();
        GsMobileButton btnBerechtigungUnbekannteApps;
        GsMobileButton btnBerechtigungNichtErteilen;
        GsLabel lblSicherheitsmeldung;
        Image imgSicherheitshinweis;

        /// <summary>
        /// Queried by CheckSichtbarkeiten and asked to request the right by the grant button. Both
        /// calls go through this single instance.
        /// </summary>
        AllFilesAccessPermission _accessPermission = new AllFilesAccessPermission();

        internal ctrlZugriffAlleDateien()
            : base(16, 16)
        {
            Margin = new Thickness(5);
            pnlMain.Padding = new Thickness(5, 5, 5, 0);
            CornerRadius = 5;
            pnlMain.BackgroundColor = Farben.FensterHintergrundfarbe;

            var lay = new Grid();
            lay.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            lay.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            lay.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            lay.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            lay.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            lay.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            lay.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            lay.Children.Add(GsLabel.ÜberschriftErstellen("Dateisystem-Zugriff"));

            lblSicherheitsmeldung = new GsLabel()
            {
                TextColor = Farben.TextFarbeHell,
                Text = $"{AppInfo.Name} bietet eine wichtige Funktion zur automatischen Datensicherung und Datenwiederherstellung. Damit können Sie Ihre App-Daten sichern und wiederherstellen, selbst wenn Sie die App deinstallieren oder Ihr Gerät wechseln. Um dies zu gewährleisten, benötigt {AppInfo.Name} die Berechtigung \"Zugriff auf alle Dateien\", nur so kann auf die vorher gesicherten Daten zugegriffen werden.",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 20)
            };
            lay.Children.Add(lblSicherheitsmeldung, 0, 1);

            imgSicherheitshinweis = new Image()
            { 
                Source = ImageSource.FromFile("hinweis_zugriff_alle_dateien"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            lay.Children.Add(imgSicherheitshinweis, 0, 2);

            // The decline button ends the dialog with false without touching the permission.
            btnBerechtigungNichtErteilen = new GsMobileButton(Farben.ControlHintergrundfarbe2, NamedSize.Medium)
            {
                TextColor = Farben.TextFarbeHell,
                HeightRequest = Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(Größen.Spacing, 20, Größen.Spacing, 0),
                Text = "Berechtigung nicht erteilen"
            };
            btnBerechtigungNichtErteilen.Clicked += btnBerechtigungNichtErteilen_Clicked;
            lay.Children.Add(btnBerechtigungNichtErteilen, 0, 3);

            btnBerechtigungUnbekannteApps = new GsMobileButton(Farben.Grün, NamedSize.Medium)
            {
                TextColor = Farben.TextFarbeHell,
                HeightRequest = Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(Größen.Spacing, 20, Größen.Spacing, 20),
                Text = "Berechtigung erteilen"
            };
            btnBerechtigungUnbekannteApps.Clicked += BtnBerechtigungUnbekannteApps_Clicked;
            lay.Children.Add(btnBerechtigungUnbekannteApps, 0, 4);

            // The content sits in a ScrollView so the long explanation, image and buttons stay
            // reachable on small screens.
            pnlMain.Content = new ScrollView() { Content = lay };
            Content = pnlMain;
            Opening += ctrlZugriffAlleDateien_Opening;
            Closed += ctrlZugriffAlleDateien_Closed;
            CheckSichtbarkeiten();
        }

        /// <summary>
        /// Does nothing when the permission is missing, which leaves the popup waiting for another
        /// resume or for the decline button.
        /// </summary>
        void CheckSichtbarkeiten()
        {
            bool ok = _accessPermission.RechteVorhanden();
            if (ok) SetDialogResult(true);
        }

        private void btnBerechtigungNichtErteilen_Clicked(object sender, System.EventArgs e)
        {
            SetDialogResult(false);
        }

        private void ctrlZugriffAlleDateien_Opening(object sender, CancelEventArgs e)
        {
            // Subscribing here rather than in the constructor ties the resume check to the open
            // popup, and the Closed handler removes it again.
            App.Instance.OnResumeEvent += Instance_OnResumeEvent;
        }

        private void Instance_OnResumeEvent(object sender, System.EventArgs e)
        {
            CheckSichtbarkeiten();
        }

        private void ctrlZugriffAlleDateien_Closed(object sender, System.EventArgs e)
        {
            App.Instance.OnResumeEvent -= Instance_OnResumeEvent;
        }

        /// <summary>
        /// Only starts the request. Whether it succeeded is read by CheckSichtbarkeiten on the next
        /// resume.
        /// </summary>
        private void BtnBerechtigungUnbekannteApps_Clicked(object sender, EventArgs e)
        {
            _accessPermission.RechteAnfordern();
        }
    }
}
