/*
 * Adds test buttons to a page that compare a measured position with one of three fixed reference
 * coordinates, show the position and height differences in an alert and then mail a report.
 * AddIxritraPunktTest registers three secondary toolbar items, and only when the product key
 * equals one fixed value. Each item starts GsTestPunkt, which uses the given measured coordinate
 * or, when none was given, the current GNSS epoch. The alert is awaited before the mail is sent,
 * so the report leaves only after the user closes the dialog.
 */
using System;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

using NorbeTia.Treiber.NMEA;
using NorbeTiaLT.Controls;

using IXRITRA.Logging;
using IXRITRA.XF.Funktionen.Datenübertragung;

using Microsoft.VisualStudio.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorbeTiaLT.Klassen;

public class GsTestPunktKlasse
{
    /// <summary>
    /// Shared reference points with UTM set; the mailed report prints Y without its first two
    /// characters and X in full.
    /// </summary>
    public static Coordinate3D pfostenKoordinate = new()
    {
        Y = 32314052.54,
        X = 5710721.57,
        Z = 71.556,
        UTM = true
    };

    public static Coordinate3D türKoordinate = new()
    {
        Y = 32314028.0620,
        X = 5710718.6980,
        Z = 70.035,
        UTM = true
    };

    public static Coordinate3D hofKoordinate = new()
    {
        Y = 32314053.460,
        X = 5710718.956,
        Z = 70.031,
        UTM = true
    };

    /// <summary>
    /// Fügt die Kommandos für die Prüfung hinzu
    /// </summary>
    /// <param name="page">Page auf die der Toolbarbutton kommt</param>
    /// <param name="istKoordinate">Ist Koordinate, wenn null dann wird die aktuelle Position verwendet</param>
    public static void AddIxritraPunktTest(GsMobileLitePage page, Coordinate3D istKoordinate = null, string bemerkung = null)
    {
        var projektschlüssel = Konstanten.Lizenzprüfung.ProduktSchlüssel;

        // Any other key adds no items, so the page shows no test buttons.
        if (projektschlüssel == "XXXX-XXXX-XXXX-XXXX")

        {
            page.ToolbarItems.Add(
                new ToolbarItem("Pfosten-Test", null, () =>
                {
                    // The toolbar callback is synchronous, so RunAsync starts the async test and
                    // the callback returns without awaiting it.
                    var jtf = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                         {
                             // istKoordinate is captured when the buttons are registered; if it
                             // was null, every click reads a fresh position because GsTestPunkt
                             // replaces only its own parameter copy.
                             await GsTestPunkt(istKoordinate, pfostenKoordinate, "Pfosten-Test", bemerkung);
                         });
                }, ToolbarItemOrder.Secondary));

            page.ToolbarItems.Add(
                new ToolbarItem("Tür-Test", null, () =>
                {
                    var jtf = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {
                        await GsTestPunkt(istKoordinate, türKoordinate, "Tür-Test", bemerkung);
                    });
                }, ToolbarItemOrder.Secondary));

            page.ToolbarItems.Add(
                new ToolbarItem("Hof-Test", null, () =>
                {
                    var jtf = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {
                        await GsTestPunkt(istKoordinate, hofKoordinate, "Hof-Punkt", bemerkung);
                    });
                }, ToolbarItemOrder.Secondary));
        }
    }

    /// <summary>
    /// Führt den Test für den Toolbar Button aus.
    /// </summary>
    /// <param name="istKoordinate">Die Aktuelle Koordinate</param>
    /// <param name="sollKoordinate">Die SollKoordinate</param>
    /// <param name="Text">Overline für Anzeige</param>
    /// <returns>kein Rückgabewert</returns>
    private static async Task GsTestPunkt(Coordinate3D istKoordinate, Coordinate3D sollKoordinate, string Text, string bemerkung = null)
    {
        // A whitespace-only remark becomes null, so no "Bemerkung" line is written to the report.
        bemerkung = string.IsNullOrWhiteSpace(bemerkung) ? null : bemerkung.ToString();

        // Falls back to the current epoch's UTM coordinate; the UTM flag is not set on this
        // object.
        if (istKoordinate == null)
            istKoordinate = new()
            {
                X = App.Instance.GNSSAntenne.GPSHandler.AktuellerEpochenAbschluss.UtmKoordinate.X,
                Y = App.Instance.GNSSAntenne.GPSHandler.AktuellerEpochenAbschluss.UtmKoordinate.Y,
                Z = App.Instance.GNSSAntenne.GPSHandler.AktuellerEpochenAbschluss.UtmKoordinate.Z,
            };

        if (istKoordinate != null)
        {
            double DistLage = istKoordinate.GetDestinceTo(sollKoordinate);

            // Signed as soll minus ist, e.g. soll 71.556 and ist 71.600 give -0.044, which passes
            // because only its absolute value is tested against 0.05.
            double DistHöhe = (sollKoordinate.Z - istKoordinate.Z);

            // The value from GetDestinceTo is compared without Math.Abs, and exactly 0.03 still
            // counts as "OK"; only values above it fail.
            string StatusLage = (DistLage > 0.03) ? "Nicht OK" : "OK";
            string StatusHöhe = (Math.Abs(DistHöhe) > 0.05) ? "Nicht OK" : "OK";

            StringBuilder sb = new();

            // "N3" prints three decimals with the current culture's separators.
            _ = sb.AppendLine("Lage:" + StatusLage.ToString() + " - diff. " + DistLage.ToString("N3"));
            _ = sb.AppendLine("Höhe:" + StatusHöhe + " - diff. " + DistHöhe.ToString("N3"));

            await Shell.Current.CurrentPage.DisplayAlert("IXRITRA Pfosten Test", sb.ToString(), "OK");

            StringBuilder Nachricht = new();
            // Substring(2) drops the first two characters of Y's default text form.
            _ = Nachricht.AppendLine(string.Format("SOLL {0}; {1}", sollKoordinate.Y.ToString().Substring(2), sollKoordinate.X));
            _ = Nachricht.AppendLine(string.Format("IST {0}; {1}", istKoordinate.Y.ToString().Substring(2), istKoordinate.X));
            if (bemerkung != null)
                _ = Nachricht.AppendLine("Bemerkung: " + bemerkung.ToString());
            _ = Nachricht.AppendLine();
            _ = Nachricht.AppendLine("Lage:" + StatusLage.ToString() + " - diff. " + DistLage.ToString("N3"));
            _ = Nachricht.AppendLine("Höhe:" + StatusHöhe + " - diff. " + DistHöhe.ToString("N3"));

            // A failed mail is only logged; the user has already seen the result and gets no error
            // dialog.
            try
            {
                await NoReplyMail.SendMail(new MailAddress("pruefung@testpunkt.example"),
                                                "IXRITRA Punkt Test",
                                                Nachricht.ToString(),
                                                "IXRITRA Punkt Test");
            }
            catch (Exception ex)
            {
                SerilogExtension.Logger.Error(ex.ToString());
            }
        }
    }
}
