using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Web;
using Serilog;
using IXRITRA.Logging;

namespace IXRITRA.Funktionen.Messanger.WhatsApp
{

	/// <summary>
	/// Mit WhatsAppDesktop kann eine Nachricht an die App gesendet werden
	/// </summary>
	public class WhatsAppDesktop
	{
		/// <summary>
		/// Stays null until a scan finishes. A scan that throws leaves it null, so the next call
		/// scans again.
		/// </summary>
		private static bool? _isWhatsAppInstalliert;

		private static ILogger? _log;

		/// <summary>
		/// The logger is created on first use and kept for later calls.
		/// </summary>
		private static ILogger log
		{
			get
			{
				if (_log == null)
				{
					_log = Log.Logger.ForContext<WhatsAppDesktop>();
				}

				return _log;
			}
		}


		/// <summary>
		/// Installationsstatus der App
		/// </summary>
		/// <returns></returns>
		public static bool IstWhatsAppInstalliert()
		{
			log.TraceStart("IstWhatsAppInstalliert");
			try
			{

				// Scans the AppX class keys under HKEY_CLASSES_ROOT for an Application subkey
				// whose ApplicationName contains whatsapp, ignoring case.
				if (_isWhatsAppInstalliert == null)
				{
					using (var classesRoot = Registry.ClassesRoot.OpenSubKey(@"\", false))
					{
						if (classesRoot != null)
						{
							foreach (var item in classesRoot.GetSubKeyNames())
							{
								if (item.StartsWith("AppX", StringComparison.OrdinalIgnoreCase))
								{
									using (var appX = classesRoot.OpenSubKey(item, false))
									{
										if (appX != null)
										{
											foreach (var itemChll in appX.GetSubKeyNames())
											{
												if (itemChll.Equals("Application", StringComparison.OrdinalIgnoreCase))
												{
													using (var appChll = appX.OpenSubKey(itemChll, false))
													{
														if (appChll != null)
														{
															var appName = appChll.GetValue("ApplicationName");
															if (appName != null && appName.ToString().ToLower().Contains("whatsapp"))
															{
																_isWhatsAppInstalliert = true;
																log.Debug("IstWhatsAppInstalliert: {0} ", _isWhatsAppInstalliert);
																return _isWhatsAppInstalliert.Value;
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}

					// Reached only when no key matched, and because false is cached, a later
					// install is not seen until the process restarts.
					_isWhatsAppInstalliert = false;
				}

				log.Debug("IstWhatsAppInstalliert: {0} ", _isWhatsAppInstalliert);
				return _isWhatsAppInstalliert.GetValueOrDefault();
			}
			catch (Exception ex)
			{
				log.Error(ex);
				return false;
			}
		}


		/// <summary>
		/// sendet Nachricht an eine internationale Telefonnummer
		/// </summary>
		/// <param name="to">Internationale Telefonnummer</param>
		/// <param name="nachricht">Nachricht</param>
		/// <returns>Zustellung wurde probiert, bzw  endgültige Zustellung konnte nicht gemessen werden..</returns>
		public static async Task<bool> NachrichtSendenAsync(string to, string nachricht, int StartUpDelay = 500)
		{
			log.TraceStart("NachrichtSendenAsync");
			log.Debug("Nachricht an {0} mit Text: {1}", to, nachricht);

			if (IstWhatsAppInstalliert())
			{
				log.Verbose("Nachricht URLEncoden");
				var nachrichtenText = HttpUtility.UrlEncode(nachricht);

				// WhatsApp muss geladen werden.. wenn nicht, ist zu wenige Zeit zum Senden..
				bool läuftWhatsApp = Process.GetProcesses().Any(x => x.ProcessName.ToLower().Contains("whatsapp"));

				try
				{
					log.Verbose("vorher starten und 500ms warten bis Nachricht übergeben wird");
					// The first launch opens the chat without text, which gives a freshly started
					// app time to load.
					Process.Start($"whatsapp://send?phone={to}");
					if (!läuftWhatsApp)
					{
						log.Debug("laufende WhatsApp Desktop Instanz nicht gefunden");
						// The wait applies only when no WhatsApp process was running, and a delay
						// of 0 or less skips it.
						if (StartUpDelay > 0) await Task.Delay(StartUpDelay);
					}

					log.Verbose("Starte WhatsApp erneut, und übergebe Text-Nachricht");
					// The second launch passes the URL-encoded text, where for example a space
					// becomes +.
					Process.Start($"whatsapp://send?phone={to}&text={nachrichtenText}");
					// True means both launches succeeded, not that the message was delivered.
					return true;
				}
				catch (Exception ex)
				{
					log.Error(ex, "Fehler beim Versuch Whatsapp zu starten bzw. zu verwenden");
					return false;
				}
			}

			return false;
		}

	}
}
