/*
 * Locates a GNSS antenna on the current WLAN and opens configuration pages of its web interface in
 * the device browser. GetAntenneAsync is the shared first step: it checks that WLAN is on,
 * searches for devices while a progress form is open, and returns the first device's information,
 * or null after telling the user why. Each public method awaits it, stops silently on null, and
 * otherwise opens one page under the antenna's IP. Exceptions are logged, not rethrown.
 */
using NorbeTiaLT.Klassen;
using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using static IXRITRA.XF.Funktionen.Netzwerk;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static NorbeTia.Treiber.GNSS.EMLID.EMLID_RS3_WIFI;

namespace NorbeTiaLT.Formular.Profil
{
    class RS3WifiEinstellungen
    {
        /// <summary>
        /// Returns the GeräteInformationen of the first device found, or null. The user has already
        /// seen an alert in both cases where WLAN is off or the search finds nothing.
        /// </summary>
        static async Task<NorbeTia.Treiber.GNSS.EMLID.EmlidAntenne> GetAntenneAsync()
        {
            var logger = IXRITRA.Logging.SerilogExtension.Logger.ForContext<RS3WifiEinstellungen>();

            IXRITRA.Logging.SerilogExtension.TraceStart(logger, nameof(GetAntenneAsync));
            if (WIFI.IsWifiEnabled)
            {                             
                using (frmProgress frmp = new frmProgress())
                {
                    frmp.Titel = Konstanten.Texte.ProgressAntenneSuchen;
                    logger.Information("Suche EMLID Antenne im Netzwerk");
                    // Both search arguments are passed as null. If several devices answer, only
                    // the first list entry is used.
                    var lstAntenne = await SucheGeräteAsync(null, null);
                    if (lstAntenne != null && lstAntenne.Count > 0)
                    {
                        // If reading the first entry throws, the error is only logged and control
                        // falls through to return null without any alert.
                        try
                        {
                            return lstAntenne[0].GeräteInformationen;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                        }
                    }
                    else
                    {
                        // The SSID is read for the alert text. The progress form is closed before
                        // the alert is awaited, because the using block would otherwise dispose it
                        // only after the user dismisses the alert.
                        var ssid = WIFI.SSID;
                        frmp.Close();
                        await Funktionen.DisplayAlertAsync($"Sie sind mit dem WLAN {ssid} verbunden. Es konnte keine Verbindung mit Ihrer GNSS-Antenne hergestellt werden.", "OK", null);
                    }
                }
            }
            else
            {                
                await Funktionen.DisplayAlertAsync($"Bitte stellen Sie eine WLAN oder Hotspot-Verbindung mit Ihrer Antenne her.", "OK", null);
            }
            // Reached on every failure path. Callers take null as a reason to stop and show no
            // further message.
            return null;
        }


        public static async Task ApnKonfigurieren()
        {
            var logger = IXRITRA.Logging.SerilogExtension.Logger.ForContext<RS3WifiEinstellungen>();

            IXRITRA.Logging.SerilogExtension.TraceStart(logger, nameof(ApnKonfigurieren));
            var antenne = await GetAntenneAsync();
            if (antenne != null)
            {
                try
                {
                    // Failures to open the browser are logged and swallowed, so the caller's await
                    // always completes normally.
                    await Browser.OpenAsync($"http://{antenne.IP}/#/mobile-data", BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        public static async Task RtkKonfigurieren()
        {
            var logger = IXRITRA.Logging.SerilogExtension.Logger.ForContext<RS3WifiEinstellungen>();

            IXRITRA.Logging.SerilogExtension.TraceStart(logger, nameof(RtkKonfigurieren));
            var antenne = await GetAntenneAsync();
            if (antenne != null)
            {
                try
                {
                    await Browser.OpenAsync($"http://{antenne.IP}/#/correction-input", BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        public static async Task NmeaKonfigurieren()
        {
            var logger = IXRITRA.Logging.SerilogExtension.Logger.ForContext<RS3WifiEinstellungen>();

            IXRITRA.Logging.SerilogExtension.TraceStart(logger, nameof(NmeaKonfigurieren));
            var antenne = await GetAntenneAsync();
            if (antenne != null)
            {
                try
                {
                    // Shows the values the user must enter on the streaming page. erg is true only
                    // for the first button; choosing Abbruch opens nothing.
                    var erg = await Funktionen.DisplayAlertAsync($"Bitte stellen Sie folgende Werte ein:\n\nChannel: TCP-Server\nPort: 9001\nFormat: NMEA\nTalker ID: GN\nMessage Type Frequenz: 1Hz", "Einstellungen vornehmen", "Abbruch");
                    if (erg) await Browser.OpenAsync($"http://{antenne.IP}/#/position-streaming-2", BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }
    }
}
