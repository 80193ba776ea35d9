/*
 * Sends a message from a fixed no-reply sender through the project's MailClient web API. On
 * Android, if no network is available and Wi-Fi is off, it switches Wi-Fi on, polls for a
 * connection about once a second, and switches Wi-Fi off again afterwards if this call turned it
 * on. The send is attempted even when no connection came up. Every failure is rethrown wrapped in
 * an exception with a fixed message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Essentials;

using Serilog;
using System.Net.Mail;

namespace IXRITRA.XF.Funktionen.Datenübertragung
{
	public class NoReplyMail
	{
		public static async Task SendMail(MailAddress Empfänger, string Betreff, string Nachrichtentext, string AnzeigeName, IEnumerable<string> Dateianhange = null)
		{
			ILogger Logger = Log.Logger.ForContext<NoReplyMail>();

			// -1 means Wi-Fi was left alone; 1 means this call enabled it and must disable it
			// again.
			int WiFiDeaktivieren = -1;
			try
			{
				Logger.Verbose("NoReply-Mail");
				Logger.Debug("Empfänger: " + Empfänger.ToString());
				Logger.Debug("Betreff: " + Betreff);
				Logger.Debug("Nachrichtentext: " + Nachrichtentext);
				Logger.Debug("AnzeigeName: " + AnzeigeName);

				if (DeviceInfo.Platform == DevicePlatform.Android)
				{
					Logger.Verbose("überprüfe Internet-Verbidung");
					if (!Netzwerk.IsNetworkConnectionAvailable && !Netzwerk.WIFI.IsWifiEnabled)
					{
						Logger.Debug("Gerät ist nicht mit dem Internet-Verbdunden. WLAN wird eingeschaltet.");
						Netzwerk.WIFI.SetWifiEnabled(true);
						WiFiDeaktivieren = 1;
						// i runs from 0 to 10 inclusive, so there are up to 11 checks, each
						// followed by a one-second delay, giving roughly 11 seconds.
						for (int i = 0; i <= 10; i++)
						{
							if (Netzwerk.IsNetworkConnectionAvailable)
								break;
							Logger.Debug("Status: Warte auf Internetverbindung");
							await Task.Delay(1000);
						}
					}

					if (!Netzwerk.IsNetworkConnectionAvailable)
					{
						// Wi-Fi is switched off here and again in finally; both happen only when
						// this call turned it on.
						if (WiFiDeaktivieren == 1)
							Netzwerk.WIFI.SetWifiEnabled(false);

						Logger.Debug("Internet-Verbindung konnte nicht aufgebaut werden");
					}
					else
					{
						Logger.Debug("Internet-Verbindung vorhanden, E-Mail wird erstellt");
					}
				}

				IXRITRA.Funktionen.WebApi.MailClient.MailMessage message = new IXRITRA.Funktionen.WebApi.MailClient.MailMessage();
				// Only the recipient's address is used. AnzeigeName is only logged.
				message.Empfänger = new IXRITRA.Funktionen.WebApi.MailClient.MailAddress(Empfänger.Address);
				message.Sender = new IXRITRA.Funktionen.WebApi.MailClient.MailAddress("noreply@mailservice.example");
				message.Betreff = Betreff;
				message.Body = Nachrichtentext;

				if (Dateianhange != null)
				{
					Logger.Verbose("Dateianlage werden hinzugefügt Internet-Verbindung");
					// Each string becomes one attachment; a null sequence means no attachments.
					foreach (string att in Dateianhange)
						message.Attachments.Add(new IXRITRA.Funktionen.WebApi.MailClient.Attachment(att));
				}

				IXRITRA.Funktionen.WebApi.MailClient.MailClient.eMailResponseStatus ret = await IXRITRA.Funktionen.WebApi.MailClient.MailClient.SendMailAsync(message);
				// Any result other than MailSent throws, using the recorded exception when there is one.
				if (ret != IXRITRA.Funktionen.WebApi.MailClient.MailClient.eMailResponseStatus.MailSent)
					if (IXRITRA.Funktionen.WebApi.MailClient.MailClient.exceptions.Any())
						throw IXRITRA.Funktionen.WebApi.MailClient.MailClient.exceptions.LastOrDefault();
					else
						throw new Exception("Die E-Mail wurde nicht gesendet.");
			}
			catch (Exception ex)
			{
				// Also wraps the exceptions thrown just above, so callers always get the fixed
				// message with the real cause as InnerException.
				throw new Exception("Fehler beim Senden der E-Mail.", ex);
			}
			finally
			{
				if (DeviceInfo.Platform == DevicePlatform.Android)
				{
					if (WiFiDeaktivieren == 1)
						Netzwerk.WIFI.SetWifiEnabled(false);
				}
			}
		}
	}
}
