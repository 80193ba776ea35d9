/*
 * Extension methods that log an exception and mail a plain-text crash report. The report holds the
 * app identity, optional extra key/value pairs and the exception's message, source and stack
 * trace. LogAndSendCrashReport logs first and then awaits SendCrashReport. SendCrashReport catches
 * any failure while building or sending the report and only logs it.
 */
using IXRITRA.Logging;
using IXRITRA.XF.Funktionen.Datenübertragung;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IXRITRA.XF.Controls
{
    public static class GsExceptionExtension
    {
        /// <summary>
        /// Protokollieren und Exception Report senden
        /// </summary>
        /// <returns></returns>
        public static async Task LogAndSendCrashReport(this Exception ex, Dictionary<string, string> WeitereParameter = null)
        {
            SerilogExtension.Error(SerilogExtension.Logger, ex);

            await SendCrashReport(ex, WeitereParameter);
        }

        /// <summary>
        /// Exceptionreport senden
        /// </summary>
        /// <returns></returns>
        public static async Task SendCrashReport(this Exception ex,
            Dictionary<string, string> WeitereParameter = null)
        {
            try
            {
                //Fehler soll kein weiterer Fehler sein
                //E-Mail zusammenstellen und senden
                StringBuilder txt = new StringBuilder();

                //Package und Version anzeigen
                string PackageName = "unbekannt";
                string Version = "unbekannt";

                //Android
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // Package and version are read only on Android and only when the package name
                    // is not null; otherwise both keep the placeholder value.
                    if (AppInfo.PackageName != null)
                    {
                        PackageName = AppInfo.PackageName;
                        Version = AppInfo.Version.ToString();
                    }
                }

                txt.AppendLine("App: " + PackageName);
                txt.AppendLine("Version " + Version);
                txt.AppendLine("");

                // Each extra pair becomes three lines: the key with a colon, the value, then a
                // blank line; for example, ("User", "42") gives "User:", "42" and "".
                if (WeitereParameter != null && WeitereParameter.Count > 0)
                {
                    foreach (var p in WeitereParameter)
                    {
                        txt.AppendLine(p.Key + ":");
                        txt.AppendLine(p.Value);
                        txt.AppendLine("");
                    }
                }

                txt.AppendLine("Zusammenfassung:");
                // Only the outer exception is written; InnerException does not appear in the text.
                txt.AppendLine(ex.Message);
                txt.AppendLine("");
                txt.AppendLine("Quelle:");
                txt.AppendLine(ex.Source);
                txt.AppendLine("");
                txt.AppendLine("Stack-Trace:");
                txt.AppendLine(ex.StackTrace);


                // Both strings passed with the body contain the package name, so reports from
                // different apps can be told apart.
                await NoReplyMail.SendMail(new MailAddress("crashreport@crashreports.example"),
                    "Fehler: " + PackageName,
                    txt.ToString(), "Fehlerbericht " + PackageName, null);
            }
            catch (Exception e2)
            {
                // The reporting failure itself is logged here, not the original exception.
                SerilogExtension.Error(SerilogExtension.Logger, e2);
            }
        }
    }//Ende GsExceptionExtension
}
