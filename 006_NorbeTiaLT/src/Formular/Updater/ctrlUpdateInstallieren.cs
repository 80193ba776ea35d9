/*
 * Popup offering an app update. It shows the target version, a restart hint and two buttons.
 * Declining switches off AutomatischUpdatePrüfung on the given ApkUpdater and closes the popup.
 * Accepting launches a separately installed updater app if one is present; otherwise it runs the
 * ApkUpdater's own install, then closes. An installation error is logged and leaves the popup
 * open.
 */
using NorbeTiaLT.Controls;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Klassen.Updater;
using Serilog;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular.Updater
{
    internal class ctrlUpdateInstallieren : GsPopup
    {
        /// <summary>
        /// Kept for both handlers: one changes its check flag, the other starts its install.
        /// </summary>
        private ApkUpdater _apkUpdater;
        private ApkUpdateInfo _updateInfo;
        private GsMobileButton btnUpdateInstallieren;
        private GsMobileButton btnUpdateVerschieben;
        private GsLabel lblÜberschrift;
        private GsLabel lblUpdateInfo1;
        private GsLabel lblUpdateInfo2;
        private ILogger logger = Log.ForContext<ctrlUpdateInstallieren>();
        private GsMobileLiteFrame pnlMain = new GsMobileLiteFrame();

        internal ctrlUpdateInstallieren(ApkUpdater apkUpdater, ApkUpdateInfo updateInfo) : base(16, 16)
        {
            logger.TraceStart();
            Margin = 5;
            _apkUpdater = apkUpdater;
            _updateInfo = updateInfo;
            pnlMain.Padding = new Thickness(5, 5, 5, 0);
            CornerRadius = 5;
            pnlMain.BackgroundColor = Farben.FensterHintergrundfarbe;
            Grid grd = new Grid();
            // All rows are Auto-sized; the children below use row indices 0, 3, 4, 5 and 7, so
            // rows without a child take no content height.
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            lblÜberschrift = GsLabel.ÜberschriftErstellen("Update vorhanden");
            // Added without a position, so the heading goes to row 0, column 0.
            grd.Children.Add(lblÜberschrift);
            lblUpdateInfo1 = new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = "Möchten Sie das Update auf Version " + updateInfo.neueVersion.versionName +
                       " installieren?",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0)
            };
            grd.Children.Add(lblUpdateInfo1, 0, 3);
            lblUpdateInfo2 = new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = "Nach erfolgreichem Update müssen Sie NorbeTia selber neu starten!",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0)
            };
            grd.Children.Add(lblUpdateInfo2, 0, 4);


            // The top margin of 20 separates the buttons from the text, and the bottom margin of
            // 20 on the install button ends the layout.
            btnUpdateVerschieben = new GsMobileButton(Farben.ControlHintergrundfarbe2,
                NamedSize.Medium)
            {
                TextColor = Farben.TextFarbeHell,
                HeightRequest = Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(Größen.Spacing, 20, Größen.Spacing, 0)
            };
            btnUpdateVerschieben.Text = "Update nicht installieren";
            btnUpdateVerschieben.Clicked += BtnUpdateVerschieben_Clicked;
            grd.Children.Add(btnUpdateVerschieben, 0, 5);

            btnUpdateInstallieren = new GsMobileButton(Farben.Grün,
                NamedSize.Medium)
            {
                TextColor = Farben.TextFarbeHell,
                HeightRequest = Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 20)
            };
            btnUpdateInstallieren.Text = "Update herunterladen und installieren";
            btnUpdateInstallieren.Clicked += BtnUpdateInstallieren_Clicked;
            grd.Children.Add(btnUpdateInstallieren, 0, 7);
            // Wrapped in a ScrollView so the grid can scroll when it is taller than the popup.
            pnlMain.Content = new ScrollView { Content = grd };
            Content = pnlMain;
        }

        private void BtnUpdateVerschieben_Clicked(object sender, System.EventArgs e)
        {
            logger.TraceStart(nameof(BtnUpdateVerschieben_Clicked));
            // Declining does not install anything; it only clears the automatic check flag on this
            // updater instance before closing.
            _apkUpdater.AutomatischUpdatePrüfung = false;
            Close();
        }

        /// <summary>
        /// async void event handler: the try/catch catches errors from the awaited install so they
        /// are logged.
        /// </summary>
        private async void BtnUpdateInstallieren_Clicked(object sender, System.EventArgs e)
        {
            logger.TraceStart(nameof(BtnUpdateInstallieren_Clicked));
            try
            {
                // When the external updater app with this package id is installed, it is launched
                // in place of the in-app installer.
                if (Betriebssystem.IstAnwendungInstalliert("de.ixritra.ixritra_apps_updater"))
                    Betriebssystem.AnwendungStarten("de.ixritra.ixritra_apps_updater");
                else
                    await _apkUpdater.UpdateInstallierenAsync();
                // Reached only without an exception, so a failed install leaves the popup open.
                Close();
            }
            catch (System.Exception err)
            {
                logger.Error(err);
            }
        }
    }
}
