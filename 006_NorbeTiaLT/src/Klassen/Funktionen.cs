using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorbeTia.Treiber;
using Serilog;
using IXRITRA.Funktionen.Extensions;
using DevExpress.XamarinForms.CollectionView;
using System.IO;
using NorbeTia.Treiber.Zugangsprofile;
using IXRITRA.XF.Forms.Progress;
using NorbeTia.Treiber.GNSS.EMLID;
using LiteDB;
using NorbeTia.Treiber.GNSS.EMLID.BTSmart;
using NorbeTia.Treiber.GNSS.Pronivo;
using NorbeTia.Treiber.GNSS;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Formular.Messen;
using NorbeTia.Treiber.Messverfahren;
using NorbeTia.Datenbank;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using System.Text.RegularExpressions;
using System.ComponentModel.DataAnnotations;
using SkiaSharp;
using System.Collections.ObjectModel;
using IXRITRA.XF.Funktionen;
using NorbeTiaLT.Formular.Sachdatenabfrage;
using NorbeTia.Treiber.NMEA;
using ZXing;
using IXRITRA.XF.Klassen.QrCode;
using NorbeTia.Treiber.GNSS.ALTUS;
using IXRITRA.XF.Klassen.Updater;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.GNSS.Leica;
using NorbeTia.Datenbank.GeoId;
using NorbeTia.Treiber.GNSS.GeneralLaser.GRLM;
using NorbeTiaLT.Formular.Updater;
using SkiaSharp.Extended.Svg;
using NorbeTiaLT.KartenZeichnen.Objekte;

namespace NorbeTiaLT.Klassen
{
	internal class Funktionen
	{
		private static ILogger _log = App.Log.ForContext<Funktionen>();

		/// <summary>
		/// Builds the driver for a GNSS profile. It returns null after telling the user when no
		/// driver is chosen, Bluetooth is off, the paired device is missing, or the APN/RTK profile
		/// the profile requires is not found. A found driver gets the profile's serial number (if
		/// it reports none) and the global elevation mask.
		/// </summary>
		public static async Task<BasisGNSS> GetGnssAntenne(GNSSProfil Profil)
		{
			iGsTextStreamSocket sckt = null;
			if (Profil.Treiber == eGNSSTreiber.KeinTreiber)
			{
				_log.Information("kein Treiber geählt.");
				await DisplayAlertAsync("Kein Treiber ausgewählt", "OK");
				return null;
			}

			if (Profil.Treiber != eGNSSTreiber.GNSSDummy)
			{
				if (Profil.BluetoothGerät != null)
				{
					// This turns Bluetooth on before the list of paired devices is read. With
					// Bluetooth off, the list can come back null and the method would abort.
					if (!App.Bluetooth.IsEnabled())
						App.Bluetooth.SetEnabled(true);

					if (App.Bluetooth != null)
					{
						_log.Verbose("App.Bluetooth.GetParedDevices");
						List<iGsTextStreamSocket> lst = App.Bluetooth.GetParedDevices();
						if (lst != null)
						{
							// No break is used, so if several paired devices share the profile's
							// name, the last one wins.
							foreach (iGsTextStreamSocket stk in lst)
								if (stk.Name == Profil.BluetoothGerät)
									sckt = stk;
						}
						else
						{
							Funktionen._log.Information("GetParedDevices() is NULL; BT deaktiviert?");
							if (!await Shell.Current.CurrentPage.DisplayAlert("", Konstanten.Texte.BluetoothGerätNichtGefunden, Konstanten.Texte.AllgemeinOK, Konstanten.Texte.BluetoothEinschalten))
								IXRITRA.XF.Funktionen.Netzwerk.Bluetooth.SystemEinstellungenÖffnen();

							return null;
						}
					}
					else
					{
						if (!await Shell.Current.CurrentPage.DisplayAlert("", Konstanten.Texte.BluetoothGerätNichtGefunden, Konstanten.Texte.AllgemeinOK, Konstanten.Texte.BluetoothEinschalten))
						{
							_log.Information("GetParedDevices() is NULL; BT deaktiviert? 2");
							IXRITRA.XF.Funktionen.Netzwerk.Bluetooth.SystemEinstellungenÖffnen();
						}

						return null;
					}
				}

				// This only applies when the connection type is the enum default and no socket was
				// found. Smart RX receivers are exempt because they are searched for on their own
				// further down.
				if (Profil.Verbindungsart == default(eVerbindungsart) && sckt == null && Profil.Treiber != eGNSSTreiber.EMLID_RX_BT_SMART)
				{
					_log.Information("Bluetooth Gerät nicht gefunden");
					if (!await Shell.Current.CurrentPage.DisplayAlert("", Konstanten.Texte.BluetoothGerätNichtGefunden, Konstanten.Texte.AllgemeinOK, Konstanten.Texte.BluetoothGerätSuchen))
						IXRITRA.XF.Funktionen.Netzwerk.Bluetooth.SystemEinstellungenÖffnen();

					return null;
				}
			}
			APNProfil aPNProfil = Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.FindOne((APNProfil x) => x.ID == Profil.APNProfil);
			if (aPNProfil == null && Profil.APNRTKProfilPrüfen())
			{
				_log.Information("APN Profil nicht gefunden");
				await Shell.Current.CurrentPage.DisplayAlert("", Konstanten.Texte.APNProfilNichtGefunden, Konstanten.Texte.AllgemeinOK);
				return null;
			}

			// The null check on the profile's RTK id stops a profile without an RTK id from
			// matching an RTK entry that also has a null id.
			RTKProfil rTKProfil = Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.RTKProfile.FindOne((RTKProfil x) => Profil.RTKProfil != null && x.ID == Profil.RTKProfil);
			if (rTKProfil == null && Profil.APNRTKProfilPrüfen())
			{
				_log.Information("RTKProfil nicht gefunden");
				await Shell.Current.CurrentPage.DisplayAlert("", Konstanten.Texte.RTKProfilNichtGefunden, Konstanten.Texte.AllgemeinOK);
				return null;
			}

			string pfad = null;
			BasisGNSS Rückgabe = null;
			switch (Profil.Treiber)
			{
				case eGNSSTreiber.SOUTHG1:
					Rückgabe = new SouthG1(sckt, aPNProfil, rTKProfil);
					break;
				case eGNSSTreiber.SOUTHS82V:
					Rückgabe = new SouthS82V(sckt, aPNProfil, rTKProfil);
					break;
				case eGNSSTreiber.PNR21:
					Rückgabe = new PNR21(sckt, aPNProfil, rTKProfil);
					break;
				case eGNSSTreiber.ALTUSNR3:
					Rückgabe = new ALTUSNR3(sckt, aPNProfil, rTKProfil);
					break;
				case eGNSSTreiber.GNSSDummy:
					Rückgabe = new DummyGPS(aPNProfil, rTKProfil);
					break;
				case eGNSSTreiber.BTNMEA:
					Rückgabe = new BTNMEA(sckt);
					break;
				case eGNSSTreiber.LeicaGS14:
					Rückgabe = new LeicaGS14(sckt, aPNProfil, rTKProfil);
					break;
				case eGNSSTreiber.LeicaGS18:
					Rückgabe = new LeicaGS18(sckt, aPNProfil, rTKProfil);
					break;
				case eGNSSTreiber.Intern:
					Rückgabe = new InternGNSS(DependencyService.Get<iInternGNSS>());
					break;
				case eGNSSTreiber.EMLID_RS2_WIFI:
					if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.NMEALoggen)
						pfad = Konstanten.Pfade.NMEALogDatei;
					Rückgabe = new EMLID_RS2_WIFI((iGsTextStreamSocket)new TCP(Profil.IPAdresse.Trim(), pfad));
					break;
				case eGNSSTreiber.EMLID_RX:
					Rückgabe = new EMLID_RX(sckt, aPNProfil, rTKProfil);
					// The receiver's own elevation mask is copied into the global setting here.
					// Line 364 then writes that global value back onto the driver, so the two stay
					// equal for EMLID RX and RS3 BT.
					Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Elevationswinkel = Rückgabe.ElevationMask;
					break;
				case eGNSSTreiber.EMLID_RS3_BT:
					Rückgabe = new EMLID_RS3_BT(sckt, aPNProfil, rTKProfil);
					Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Elevationswinkel = Rückgabe.ElevationMask;
					break;
				case eGNSSTreiber.EMLID_RS3_WIFI:
					{
						string altAntenne;
						// "letzteAntenne" is one preference key shared by RS3 WIFI, RX Smart and
						// GRLM. Picking a device of one type overwrites the remembered device of
						// another.
						altAntenne = Preferences.Get("letzteAntenne", string.Empty);
						if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.NMEALoggen)
							pfad = Konstanten.Pfade.NMEALogDatei;
						Funktionen._log.Information("Suche RS3 WIFI Antenne");
						List<EMLID_RS3_WIFI> Antennen;
						using (var progress = new frmProgress())
						{
							progress.Show("Bitte warten, RS3 wird gesucht");
							Funktionen._log.Debug("SucheGeräteAsync");
							Antennen = await EMLID_RS3_WIFI.SucheGeräteAsync(rTKProfil, pfad);
						}
						if (Antennen != null && Antennen.Any())
						{
							// The last used device is preferred. If it is not found among the
							// search results, the first device found is taken instead.
							if (!string.IsNullOrWhiteSpace(altAntenne))
								Rückgabe = Antennen.Where(x => x.GeräteInformationen.Bezeichnung == altAntenne).FirstOrDefault();
							if (Rückgabe == null)
								Rückgabe = Antennen.FirstOrDefault();
							if (Rückgabe != null)
								Preferences.Set("letzteAntenne", ((EMLID_RS3_WIFI)Rückgabe).GeräteInformationen.Bezeichnung);
						}
						else
							Funktionen._log.Debug("keine Antenne gefunden");
						break;
					}

#if BLE_TREIBER // EMLID RX Smart and GLRM are Bluetooth LE drivers that exist nowhere in the repo (README)
				case eGNSSTreiber.EMLID_RX_BT_SMART:
					{
						string altAntenne;
						altAntenne = Preferences.Get("letzteAntenne", string.Empty);
						List<EMLID_RX_SMART> Antennen = null;
						using (var progress = new frmProgress())
						{
							progress.Show("Bitte warten, Geräte werden gesucht.");
							Funktionen._log.Debug("SucheGeräteAsync");
							Antennen = await EMLID_RX_SMART.SucheGeräteAsync(rTKProfil, altAntenne);
						}
						if (Antennen != null)
						{
							var geräteNamen = Antennen.Select(x => x.BezeichnungKurz).ToArray();
							Funktionen._log.Debug("NMEA-LOG: {0} Ziel {1}", Projektmanager.Instanz.Einstellung.LokaleEinstellungen.NMEALoggen, Konstanten.Pfade.NMEALogDatei);
							foreach (var antenne in Antennen)
							{
								if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.NMEALoggen)
									antenne.JsonLogPfad = Konstanten.Pfade.NMEALogDatei;
								else
									antenne.JsonLogPfad = null;
							}

							// A single device is taken without asking the user. With several, a
							// selection sheet is shown. Cancel, an empty answer or an empty list
							// leaves the return value null.
							if (Antennen.Count == 1)
							{
								Rückgabe = Antennen.SingleOrDefault(x => x.BezeichnungKurz == geräteNamen[0]);
								if (Rückgabe != null)
									Preferences.Set("letzteAntenne", geräteNamen[0]);
							}
							else
							{
								var geräteName = string.Empty;
								// When the list is empty, display is false and the else branch
								// logs "no antenna in range".
								var display = Antennen.Count > 1;
								if (display)
								{
									geräteName = await Shell.Current.CurrentPage.DisplayActionSheet("Antenne auswählen", "Abbruch", null, geräteNamen);
									display = true;
								}

								if (display)
								{
									if (geräteName != null && geräteName != string.Empty && geräteName != "Abbruch")
									{
										Rückgabe = Antennen.SingleOrDefault(x => x.BezeichnungKurz == geräteName);
										if (Rückgabe != null)
											Preferences.Set("letzteAntenne", geräteName);
									}
								}
								else
									Funktionen._log.Information("keine Antenne in Reichweite");
							}
						}
						else
							Funktionen._log.Information("keine Antenne in Reichweite");
						break;
					}

				case eGNSSTreiber.GLRM:
					{
						string altAntenne;
						altAntenne = Preferences.Get("letzteAntenne", string.Empty);
						List<GLRM> Antennen = null;
						using (var progress = new frmProgress())
						{
							progress.Show("Bitte warten, Geräte werden gesucht.");
							Funktionen._log.Debug("SucheGeräteAsync");
							Antennen = await GLRM.SucheGeräteAsync(rTKProfil, altAntenne);
						}
						if (Antennen != null)
						{
							var geräteNamen = Antennen.Select(x => x.BezeichnungKurz).ToArray();
							Funktionen._log.Debug("NMEA-LOG: {0} Ziel {1}", Projektmanager.Instanz.Einstellung.LokaleEinstellungen.NMEALoggen, Konstanten.Pfade.NMEALogDatei);
							foreach (var antenne in Antennen)
							{
								if (Projektmanager.Instanz.Einstellung.LokaleEinstellungen.NMEALoggen)
									antenne.JsonLogPfad = Konstanten.Pfade.NMEALogDatei;
								else
									antenne.JsonLogPfad = null;
							}
							if (Antennen.Count == 1)
							{
								Rückgabe = Antennen.SingleOrDefault(x => x.BezeichnungKurz == geräteNamen[0]);
								if (Rückgabe != null)
									Preferences.Set("letzteAntenne", geräteNamen[0]);
							}
							else
							{
								var geräteName = string.Empty;
								var display = Antennen.Count > 1;
								if (display)
								{
									geräteName = await Shell.Current.CurrentPage.DisplayActionSheet("Antenne auswählen", "Abbruch", null, geräteNamen);
									display = true;
								}
								if (display)
								{
									if (geräteName != null && geräteName != string.Empty && geräteName != "Abbruch")
									{
										Rückgabe = Antennen.SingleOrDefault(x => x.BezeichnungKurz == geräteName);
										if (Rückgabe != null)
											Preferences.Set("letzteAntenne", geräteName);
									}
								}
								else
									Funktionen._log.Information("keine Antenne in Reichweite");
							}
						}
						else
							Funktionen._log.Information("keine Antenne in Reichweite");
						break;
					}
#endif
			}

			// No driver was obtained. The static driver list is used to find the connection type,
			// so the hint can point at location services (Bluetooth) or WLAN. The method still
			// returns null.
			if (Rückgabe == null)
			{
				Funktionen._log.Debug("Antennen Treiber {0} nicht gefunden", Profil.Treiber);
				BasisGNSS gNSS = Funktionen.GetGnssTreiber().Where((BasisGNSS x) => x.Treiber == Profil.Treiber).FirstOrDefault();
				if (gNSS != null)
				{
					Funktionen._log.Debug("Antennen Verbindungsart {0}", gNSS.Verbindungsart);
					if (gNSS.Verbindungsart == eVerbindungsart.Bluetooth)
					{
						// For Bluetooth receivers the check is whether phone location services are
						// on, not Bluetooth. Only when they are already on is the "no antenna in
						// range" alert shown.
						bool Einschalten = IXRITRA.XF.Funktionen.Geolocation.GPS.IstGPSAktiv();
						Funktionen._log.Debug("isGPSAktiv");
						if (!Einschalten)
						{
							Funktionen._log.Information("Am Telefon sind keine Standort-Dienste aktiviert. Bitte aktivieren Sie Standort-Dienste.");
							Einschalten = await DisplayAlertAsync("Bitte aktivieren Sie Ihre Standort-Dienste um sich mit Ihrer GNSS-Antenne verbinden zu können.", "Standort aktivieren...", "Abbruch");
							if (Einschalten)
								IXRITRA.XF.Funktionen.Geolocation.GPS.GpsEinstellungsFensterZeigen();
						}
						else
							await DisplayAlertAsync("keine Antenne in Reichweite", "OK");
					}
					else if (gNSS.Verbindungsart == eVerbindungsart.TCPIP)
					{
						bool Einschalten = IXRITRA.XF.Funktionen.Netzwerk.WIFI.IsWifiEnabled;
						if (!Einschalten)
						{
							Funktionen._log.Information("Am Telefon ist WIFI deaktiviert.");
							IXRITRA.XF.Funktionen.Netzwerk.WIFI.SetWifiEnabled(true);
							await DisplayAlertAsync("Bitte aktivieren Sie WLAN und verbinden sich über WLAN mit Ihrer GNSS-Antenne", "OK");
						}
					}
				}
			}
			else
			{
				if (string.IsNullOrEmpty(Rückgabe.Seriennummer))
					Rückgabe.Seriennummer = Profil.Seriennummer;

				Rückgabe.ElevationMask = Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Elevationswinkel;
				Funktionen._log.Debug("Antennen-Treiber: {0}", Rückgabe.Bezeichnung);
				Funktionen._log.Debug("Antennen-Seriennummer: {0}", Rückgabe.Seriennummer);
				Funktionen._log.Debug("Antennen-Firmware: {0}", Rückgabe.FirmwareString);
				Funktionen._log.Debug("Antennen-API: {0}", Rückgabe.ApiVersionString);
				Funktionen._log.Debug("Antennen-ElevationMask: {0}", Rückgabe.ElevationMask);
			}

			return Rückgabe;
		}

		/// <summary>
		/// Builds the driver list for selection. The eight drivers added first are sorted by name.
		/// The five inserted afterwards always stay at positions 0 to 4 in the fixed order shown.
		/// </summary>
		public static BasisGNSS[] GetGnssTreiber()
		{
			IXRITRA.Logging.SerilogExtension.TraceStart(_log, nameof(GetGnssTreiber));
			List<BasisGNSS> Rückgabe = new List<BasisGNSS>();
			Rückgabe.Add(new ALTUSNR3());
#if BLE_TREIBER // left-out BLE driver (README)
			Rückgabe.Add(new EMLID_RX_SMART());
#endif
			Rückgabe.Add(new EMLID_RS3_WIFI());
			Rückgabe.Add(new LeicaGS14());
			Rückgabe.Add(new LeicaGS18());
			Rückgabe.Add(new PNR21());
			Rückgabe.Add(new SouthG1());
			Rückgabe.Add(new SouthS82V());
			Rückgabe = Rückgabe.OrderBy(x => x.Bezeichnung).ToList();
			Rückgabe.Insert(0, new EMLID_RX());
#if BLE_TREIBER // left-out BLE driver (README)
			Rückgabe.Insert(1, new GLRM());
#endif
			Rückgabe.Insert(2, new EMLID_RS3_BT());
			Rückgabe.Insert(3, new EMLID_RS2_WIFI());
			Rückgabe.Insert(4, new InternGNSS());

			return Rückgabe.ToArray();
		}

		/// <summary>
		/// Collects the distinct @...@ placeholders in a text, lower-cased, in order of first
		/// appearance.
		/// </summary>
		public static List<string> FindeVariableByRegEx(string txt)
		{
			string pat = @"(@\w{1,30}@)|(@info\w{1,45}@)";
			// An escaped "\@" is replaced by "<at>" first, so that a literal @ cannot open or
			// close a placeholder.
			txt = txt.Replace("\\@", "<at>");
			MatchCollection match = Regex.Matches(txt, pat);
			List<string> Rückgabe = new List<string>();
			foreach (Match m in match)
			{
				if (!Rückgabe.Contains(m.Value.ToLower()))
					Rückgabe.Add(m.Value.ToLower());
			}
			return Rückgabe;
		}

		/// <summary>
		/// Prüft ob eine Internetverbindung besteht.
		/// </summary>
		public static async Task<bool> OnlineAsync()
		{
			try
			{
				using (var api = new IXRITRA.Funktionen.WebApi.WebApiClient())
				{
					return await api.PingAsync();
				}
			}
			catch (Exception ex)
			{
				ex.Ereignislog();
				return false;
			}
		}

		public static async Task ZIPDateiEntpackenAsync(byte[] data, string ZielOrdner)
		{
			// The bytes go through a temp file because the unpacking overload reads from a path.
			// If unpacking throws, the temp file is not deleted.
			String ZIP = Path.GetTempFileName();
			File.WriteAllBytes(ZIP, data);
			await ZIPDateiEntpackenAsync(ZIP, ZielOrdner);
			File.Delete(ZIP);
		}

		public static async Task ZIPDateiEntpackenAsync(String ZIP, String ZielOrdner)
		{
			_log.Information("ZIPDateiEntpacken");
			_log.Debug("ZIP '" + ZIP + "'");
			_log.Debug("ZielOrdner '" + ZielOrdner + "'");
			_log.Information("Lösche und erstelle Zielordner '" + ZielOrdner + "'")
			;
			// The target folder is deleted recursively before unpacking, so anything already in it
			// is lost even if the archive turns out to be empty or unreadable.
			if (Directory.Exists(ZielOrdner))
				Directory.Delete(ZielOrdner, true);
			Directory.CreateDirectory(ZielOrdner);

			var basisOrdner = Path.GetFullPath(ZielOrdner);
			if (!basisOrdner.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basisOrdner += Path.DirectorySeparatorChar;

			using (var zip = System.IO.Compression.ZipFile.OpenRead(ZIP))
			{
				foreach (var entry in zip.Entries)
					using (var s = entry.Open())
					{
						_log.Information("bearbeite ZIP-Eintrag " + entry.FullName);

						// Every entry path is resolved to a full path and must start with the
						// target folder plus a trailing separator. This stops entries such as
						// "../x" from writing outside the folder, and the trailing separator stops
						// a sibling like "Ziel2" from matching "Ziel".
						var ziel = Path.GetFullPath(Path.Combine(basisOrdner, entry.FullName));
						if (!ziel.StartsWith(basisOrdner, StringComparison.Ordinal))
						{
							_log.Warning("ZIP-Eintrag liegt außerhalb des Zielordners und wird übersprungen: " + entry.FullName);
							continue;
						}
						var ordner = Path.GetDirectoryName(ziel);
						if (!Directory.Exists(ordner))
						{
							_log.Information("erstelle nicht vorhanden Ordner " + ordner);
							Directory.CreateDirectory(ordner);
						}
						// Directory entries have length zero and an empty file name, so they only
						// create folders here. An empty file is never written either, because the
						// length check skips it too.
						if (entry.Length > 0 && Path.GetFileName(entry.FullName).Length > 0)
						{
							_log.Information("erstelle Datei " + entry.FullName);
							_log.Debug($"File-Length {entry.Length}");

							using (var ms = new MemoryStream())
							{
								await s.CopyToAsync(ms);
								ms.Position = 0;

								File.WriteAllBytes(ziel, await ms.ToArrayAsync());
								Int64 future = new FileInfo(ziel).Length;
							}
						}
					}
			}
		}

		public static bool HeaderGrafikVerwenden()
		{
			// An explicit debug setting overrides the idiom and size rules.
			if (debugEinstellungen._UseHeaders != null)
				return debugEinstellungen.UseHeaders;
			else if (IstTabletDisplay())
				return false;
			else if (IstKleinesDisplay())
				return false;
			else
				return true;
		}

		public static bool IstTabletDisplay() => Device.Idiom == TargetIdiom.Tablet;

		public static bool IstKleinesDisplay()
		{
			// Despite the variable names, this is the display height in physical pixels divided by
			// the density. That gives the height in device-independent units, and 768 units or
			// less counts as a small display.
			double hoeheInZoll = DeviceDisplay.MainDisplayInfo.Height;
			double auflösung = DeviceDisplay.MainDisplayInfo.Density;
			int pixelHöhe = Convert.ToInt32(hoeheInZoll / auflösung);

			return pixelHöhe <= 768;
		}

		/// <summary>
		/// Zeigt eine Auswahlliste an.
		/// </summary>
		/// <param name="title">Titel</param>
		/// <param name="buttons">Einträge</param>
		/// <returns>Wert der gewählten Auswahl.</returns>
		public static async Task<String> DisplayUniversalAuswahlAsync(string title, IEnumerable<string> buttons)
		{
			return await DisplayUniversalAuswahlAsync(title, String.Empty, String.Empty, "Header_UniversalAuswahl", buttons);
		}
		/// <summary>
		/// Zeigt eine Auswahlliste an.
		/// </summary>
		/// <param name="title">Titel</param>
		/// <param name="Option">Rahmenoption</param>
		/// <param name="buttons">Einträge</param>
		/// <returns>Wert der gewählten Auswahl.</returns>
		public static async Task<String> DisplayUniversalAuswahlAsync(string title, String Option, IEnumerable<string> buttons)
		{
			return await DisplayUniversalAuswahlAsync(title, String.Empty, Option, "Header_UniversalAuswahl", buttons);
		}
		/// <summary>
		/// Zeigt eine Auswahlliste an.
		/// </summary>
		/// <param name="title">Titel</param>
		/// <param name="Text">Textzeile oberhalb der Liste</param>
		/// <param name="Option">Rahmenoption</param>
		/// <param name="buttons">Einträge</param>
		/// <returns>Wert der gewählten Auswahl.</returns>
		public static async Task<String> DisplayUniversalAuswahlAsync(string title, String Text, String Option, IEnumerable<string> buttons)
		{
			return await DisplayUniversalAuswahlAsync(title, Text, Option, "Header_UniversalAuswahl", buttons);
		}

		/// <summary>
		/// Zeigt eine Auswahlliste an.
		/// </summary>
		/// <param name="title">Titel</param>
		/// <param name="Text">Textzeile oberhalb der Liste</param>
		/// <param name="Option">Rahmenoption</param>
		/// <param name="HeaderGrafik">Header-Grafik</param>
		/// <param name="buttons">Einträge</param>
		public static async Task<String> DisplayUniversalAuswahlAsync(string title, String Text, String Option, String HeaderGrafik = "Header_UniversalAuswahl", IEnumerable<string> buttons = null)
		{
			ObservableCollection<UniversalAuswahlItem> lstItems = new ObservableCollection<UniversalAuswahlItem>();
			// Here buttons must not be null even though it defaults to null, because it is
			// enumerated directly.
			foreach (var b in buttons)
				lstItems.Add(new UniversalAuswahlItem(b));
			object ret = await Funktionen.DisplayUniversalAuswahlAlsDialogAsync(title, Text, Option, HeaderGrafik, lstItems);
			if (ret != null)
				return ret.ToString();
			return null;
		}

		/// <summary>
		/// Zeigt eine Auswahlliste an.
		/// </summary>
		/// <param name="title">Titel</param>
		/// <param name="Text">Textzeile oberhalb der Liste</param>
		/// <param name="Option">Rahmenoption</param>
		/// <param name="buttons">Einträge</param>
		public static async Task<String> DisplayUniversalAuswahlAsync(string title, String Text, UniversalOptionItem Option, IEnumerable<string> buttons = null)
		{
			ObservableCollection<UniversalAuswahlItem> lstItems = new ObservableCollection<UniversalAuswahlItem>();
			foreach (var b in buttons)
				lstItems.Add(new UniversalAuswahlItem(b));
			object ret = await Funktionen.DisplayUniversalAuswahlAsync(title, Text, new UniversalOptionItem[1] { Option }, "Header_UniversalAuswahl", lstItems);
			if (ret != null)
				return ret.ToString();
			return null;
		}
		/// <summary>
		/// Zeigt eine Auswahlliste an.
		/// </summary>
		/// <param name="title">Titel</param>
		/// <param name="Text">Textzeile oberhalb der Liste</param>
		/// <param name="Option">Rahmenoption</param>
		/// <param name="HeaderGrafik">Header-Grafik</param>
		/// <param name="buttons">Einträge</param>
		public static async Task<bool> DisplayUniversalAuswahlAsync(string title, String Text, UniversalOptionItem Option, String HeaderGrafik = "Header_UniversalAuswahl", ObservableCollection<UniversalAuswahlItem> buttons = null)
		{
					// Returns true as soon as the dialog returns any selection, whatever item was
					// chosen.
					return await Funktionen.DisplayUniversalAuswahlAsync(title, Text, new UniversalOptionItem[1] { Option }, HeaderGrafik, buttons) != null;

		}
		/// <summary>
		/// Zeigt eine Auswahlliste an.
		/// </summary>
		/// <param name="title">Titel</param>
		/// <param name="Text">Textzeile oberhalb der Liste</param>
		/// <param name="Option">Rahmenoption</param>
		/// <param name="HeaderGrafik">Header-Grafik</param>
		/// <param name="buttons">Einträge</param>
		public static async Task<object> DisplayUniversalAuswahlAlsDialogAsync(string title, String Text, String Option, String HeaderGrafik = "Header_UniversalAuswahl", ObservableCollection<UniversalAuswahlItem> buttons = null)
		{
			List<UniversalOptionItem> lstOptionen = new List<UniversalOptionItem>();
			// Option is a "|"-separated list, and blank parts are skipped. For example, "A||B "
			// gives the two options "A" and "B ". Option must not be null.
			foreach (string itm in Option.Split('|'))
			{
				if (!string.IsNullOrWhiteSpace(itm))
				{
					lstOptionen.Add(new UniversalOptionItem(itm));
				}
			}

			return await Funktionen.DisplayUniversalAuswahlAsync(title, Text, lstOptionen.ToArray(), HeaderGrafik, buttons);
		}
		/// <summary>
		/// Zeigt eine Auswahlliste an.
		/// </summary>
		/// <param name="title">Titel</param>
		/// <param name="Text">Textzeile oberhalb der Liste</param>
		/// <param name="Option">Rahmenoption</param>
		/// <param name="HeaderGrafik">Header-Grafik</param>
		/// <param name="buttons">Einträge</param>
		public static async Task<object> DisplayUniversalAuswahlAsync(string title, String Text, IEnumerable<UniversalOptionItem> Option, String HeaderGrafik = "Header_UniversalAuswahl", ObservableCollection<UniversalAuswahlItem> buttons = null)
		{
			FormularUniversalAuswahl frm = new FormularUniversalAuswahl(title, Text, Option, HeaderGrafik, buttons, true, null);

			// Returns null when the dialog is dismissed without confirming.
			if (await frm.ShowDialogAsync())
				return frm._itemAusgewählt;
			else
				return null;
		}

		public static async Task<String?> QrCodeScannenAsync()
		{
			IXRITRA.Logging.SerilogExtension.TraceStart(Funktionen._log, "QrCodeScannenAsync");
			var erg = await QrCodeScanner.Scan(Konstanten.Texte.QrCodeScannen);
			if (erg == null)
            {
				return null;
            }
			else
				return erg.Text;
		}

		public static Xamarin.Essentials.Location GetLastKnownLocation()
		{
			Location lastKnownLocation = null;
			if (App.Instance.GNSSAntenne != null && App.Instance.GNSSAntenne.GPSHandler.AktuellerEpochenAbschluss != null)
			{
				_log.Information("Get AktuellerEpochenAbschluss Koordinate");
				lastKnownLocation = App.Instance.GNSSAntenne.GPSHandler.AktuellerEpochenAbschluss.UtmKoordinate.GetXamarinLocation();
			}
			return lastKnownLocation;
		}

		/// <summary>
		/// The state is cached for the life of the process. CacheNachResumeReset clears it, so the
		/// next call resolves the position again.
		/// </summary>
		private static Bundesland AktuellesBundesland = null;
		public static void CacheNachResumeReset()
		{
			AktuellesBundesland = null;
		}
		public async static Task<Bundesland> GetAktuellesBundeslandAsync()
		{
			IXRITRA.Logging.SerilogExtension.TraceStart(Funktionen._log, "GetAktuellesBundeslandAsync");
			try
			{
				if (AktuellesBundesland != null)
				{
					Funktionen._log.Information("Verwende Ergebnis {@0}", AktuellesBundesland);
					return AktuellesBundesland;
				}

				// Uses the last GNSS epoch first. If there is none, it falls back to the first
				// point graphic's last position in the standard coordinate system, converted from
				// UTM to latitude/longitude.
				Xamarin.Essentials.Location location = GetLastKnownLocation();
				if (location == null)
				{
					try
					{
						Lage atmp = Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte
							.Where(x => x.Geometrie == GeometrieOption.Punkt)
							.Select(x => ((KartenZeichnen.Objekte.GrafikPunkt)x).DatenbankPunkt.Lagen.Where(l=>l.LST ==Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST).LastOrDefault()).FirstOrDefault();
						if (atmp != null)
						{
							double B = 0;
							double L = 0;
							NorbeTia.Treiber.UTMUmrechner.UTMUmrechner.Transform_UTM_To_Geografisch(Convert.ToDouble(atmp.X), Convert.ToDouble(atmp.Y), ref B, ref L);
							location = new Location(B, L);
						}
					}
					catch (Exception ex)
					{
						ex.Ereignislog();
					}
				}

				if (location != null)
				{
					Funktionen._log.Debug("Aktuelle Position {0}", location);
					Funktionen._log.Information("GetPlacemarksAsync");
					// Only placemarks with a non-empty AdminArea are considered. If none has one,
					// the cache stays null and null is returned.
					Placemark placemark = (await Geocoding.GetPlacemarksAsync(location)).Where(x => !string.IsNullOrEmpty(x.AdminArea)).FirstOrDefault();
					if (placemark != null)
					{
						Funktionen._log.Information("Placemark gefunden {@0}", placemark);
						if (placemark.AdminArea != null)
						{
							Funktionen._log.Debug("AdminArea: " + placemark.AdminArea);
							switch (placemark.AdminArea)
							{
								case "Mecklenburg-Vorpommern":
									AktuellesBundesland = Bundesland.Mecklenburg_Vorpommern;
									break;
								case "Berlin":
									AktuellesBundesland = Bundesland.Berlin;
									break;
								case "Brandenburg":
									AktuellesBundesland = Bundesland.Brandenburg;
									break;
								case "Sachsen":
									AktuellesBundesland = Bundesland.Sachsen;
									break;
								case "Sachsen-Anhalt":
									AktuellesBundesland = Bundesland.Sachsen_Anhalt;
									break;
								case "Thüringen":
									AktuellesBundesland = Bundesland.Thüringen;
									break;
								case "Bremen":
									AktuellesBundesland = Bundesland.Bremen;
									break;
								case "Hamburg":
									AktuellesBundesland = Bundesland.Hamburg;
									break;
								case "Niedersachsen":
									AktuellesBundesland = Bundesland.Niedersachsen;
									break;
								case "Schleswig-Holstein":
									AktuellesBundesland = Bundesland.Schleswig_Holstein;
									break;
								// Both spellings are accepted because the geocoder's AdminArea
								// text is compared literally.
								case "Baden-Würtemberg":
								case "Baden-Württemberg":
									AktuellesBundesland = Bundesland.Baden_Württemberg;
									break;
								case "Bayern":
									AktuellesBundesland = Bundesland.Bayern;
									break;
								case "Nordrhein-Westfalen":
									AktuellesBundesland = Bundesland.Nordrhein_Westfalen;
									break;
								case "Hessen":
									AktuellesBundesland = Bundesland.Hessen;
									break;
								case "Rheinland-Pfalz":
									AktuellesBundesland = Bundesland.Rheinland_Pfalz;
									break;
								case "Saarland":
									AktuellesBundesland = Bundesland.Saarland;
									break;
								// Any other AdminArea, including a region outside Germany, is
								// mapped to Nordrhein-Westfalen.
								default:
									AktuellesBundesland = Bundesland.Nordrhein_Westfalen;
									break;
							}
						}
					}
				}
				else
				{
					// Without any position, a state is only assumed when a debugger is attached.
					// In normal runs the result stays null and is not cached, so the next call
					// tries again.
					if (Debugger.IsAttached)
					{
						Funktionen._log.Information("DEBUG; kein Bundesland ermittelt worden. Dann wird NRW als Standard verwendet");
						AktuellesBundesland = Bundesland.Nordrhein_Westfalen;
					}
				}

				Funktionen._log.Information("Ergebnis {@0}", AktuellesBundesland);

				return AktuellesBundesland;
			}
			catch (Exception ex)
			{
				ex.Ereignislog();
				return null;
			}
		}

		/// <summary>
		/// Returns the number of epochs taken from the first word of the chosen entry, so "10 … -
		/// Kataster" gives 10. It returns -1 on cancel or on an answer not in the list.
		/// </summary>
		public async static Task<int> EpochenWählenAsync()
		{
			List<string> lst = new List<string>();
			lst.Add("1 Epoche");
			lst.Add("5 " + Konstanten.Texte.EpochenLang + " - Topografie");
			lst.Add("10 " + Konstanten.Texte.EpochenLang + " - Kataster");
			string erg = await GsActionSheet.DisplayActionSheetAsync(Application.Current.MainPage, Konstanten.Texte.EpochenAuswahl, Konstanten.Texte.AllgemeinAbbruch, null, lst.ToArray());
			if (erg != null)
			{
				if (lst.Contains(erg))
				{
					// The parse relies on every entry starting with a number followed by a space.
					string itm = erg.Split(' ')[0];
					int v = Int32.Parse(itm);
					return v;
				}
			}
			return -1;
		}

		/// <summary>
		/// Startet eine GNSS-Messung.
		/// </summary>
		public async static Task<Messergebnis?> GNSSMessungStartenAsync(GsMobileLitePage page)
		{
			try
			{
				IXRITRA.Logging.SerilogExtension.TraceStart(Funktionen._log, "GNSSMessungStartenAsync");
				_log.Verbose("PushModalAsync -> frmGPSMessung");
				frmGPSMessung frmMessung = new frmGPSMessung();
				await Shell.Current.Navigation.PushModalAsync(frmMessung);

				// When the IMU is in use, an IMU in error shows the IMU message and ends without
				// measuring; the measuring page pushed just before is closed again.
				if (App.Instance.GNSSAntenne != null && App.Instance.GNSSAntenne.HatImu && App.Instance.GNSSAntenne.ImuVerwenden)
				{
					var messdaten = App.Instance.GNSSAntenne.GPSHandler.AktuellerEpochenAbschluss;
					if (messdaten != null && messdaten.Imu != null)
					{
						Funktionen._log.Information(string.Format("IMU Status {0}", messdaten.Imu.Status));
						if (messdaten.Imu.Status == EpochenAbschluss.EpochenImu.ImuStatusEnum.Fehler)
						{
							await page.DisplayAlert("IMU Meldung", messdaten.Imu.Nachricht, "OK");
							await Shell.Current.Navigation.PopModalAsync();
							return null;
						}
					}
				}

				_log.Verbose("PlayAudio");
				AudioManager.PlayAudio(AudioManager.eAudioFile.MessungStarten);
				Messergebnis Messung = await App.GPSMessung.StartenAsync();
				bool blnSpeichern = true;
				bool debugFortfahren = false;
				// debugFortfahren is always false here, so a cancelled measurement is never saved.
				if (Messung.IstAbgebrochen && !debugFortfahren)
				{
					_log.Verbose("Messung abgebrochen");
					if (Messung.Begründung == "")
						await page.DisplayAlert("", "Messung abgebrochen", "OK");
					else
						await page.DisplayAlert("Messung abgebrochen", Messung.Begründung, "OK");
					blnSpeichern = false;
				}
				else
				{
					// KQ_prüfen 0 checks KQ2D and any other value checks KQ3D. DOP_prüfen 0 checks
					// PDOP and any other value checks HDOP. Both are compared against their max
					// setting. If a limit is exceeded, the user can still choose to keep the
					// result.
					if (App.Instance.GNSSAntenne.UnterstütztKorrekturDaten)
					{
						bool Überschritten = false;
						if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.KQ_prüfen == 0)
						{
							if (Messung.KQ2D > Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.KQ_max)
							{
								Funktionen._log.Warning("Grenzwerte für KQ2D überschritten ({0})", Messung.KQ2D);
								Überschritten = true;
							}
						}
						else if (Messung.KQ3D > Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.KQ_max)
						{
							Funktionen._log.Warning("Grenzwerte für KQ3D überschritten ({0})", Messung.KQ3D);
							Überschritten = true;
						}

						if (Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.DOP_prüfen == 0)
						{
							if (Messung.PDOP > Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.DOP_max)
							{
								Funktionen._log.Warning("Grenzwerte für PDOP überschritten ({0})", Messung.PDOP);
								Überschritten = true;
							}
						}
						else if (Messung.HDOP > Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.DOP_max)
						{
							Funktionen._log.Warning("Grenzwerte für HDOP überschritten ({0})", Messung.HDOP);
							Überschritten = true;
						}

						if (Überschritten)
						{
							Funktionen._log.Warning("Grenzwerte für KQ/DOP überschritten");
							if (!await page.DisplayAlert("", NorbeTiaLT.Einstellungen.Konstanten.grenzwertÜberschreitung, NorbeTiaLT.Einstellungen.Konstanten.JA, NorbeTiaLT.Einstellungen.Konstanten.NEIN))
								blnSpeichern = false;
						}
					}
					else
					{
						// Antennas without correction data always ask for confirmation, because no
						// quality limits are available to check.
						Funktionen._log.Warning("Antenne unterstützt keine Korrektur-Daten. Daher immer warnen");
						if (!await page.DisplayAlert("", NorbeTiaLT.Einstellungen.Konstanten.KatasterGenauigkeit, NorbeTiaLT.Einstellungen.Konstanten.JA, NorbeTiaLT.Einstellungen.Konstanten.NEIN))
							blnSpeichern = false;
					}
					// A missing coordinate, or one with X or Y not above zero, is treated as no
					// reception and is never saved, even after the user has confirmed.
					if (Messung.GemesseneKoordinate == null || Messung.GemesseneKoordinate.Y <= 0 || Messung.GemesseneKoordinate.X <= 0)
					{
						AudioManager.Beep();
						Funktionen._log.Debug("Keine Koordinate empfangen");
						await page.DisplayAlert("", "Keine Koordinate empfangen !", NorbeTiaLT.Einstellungen.Konstanten.OK);
						blnSpeichern = false;
					}

					_log.Information("Messung_Messung_Abgeschlossen");

				}

				Funktionen._log.Information("Messung.IstGültig && blnSpeichern ({0})", Messung.IstGültig);
				Funktionen._log.Information("SpeichernAsync? ({0})", blnSpeichern);
				// A result is returned only if it is valid and no check or the user rejected it.
				// Otherwise the method returns null.
				if (Messung.IstGültig && blnSpeichern)
					return Messung;
			}
			catch (Exception ex)
			{
				IXRITRA.Logging.SerilogExtension.Error(Funktionen._log, ex);
			}
			IXRITRA.Logging.SerilogExtension.TraceStop(Funktionen._log, "GNSSMessungStartenAsync");
			return null;
		}

		/// <summary>
		/// Fragt die Sachdaten ab (falls vorhanden)
		/// </summary>
		public async static Task<Berechnungsschritt?> SySachdatenAbfragenAsync(Berechnungsschritt Schritt)
		{
			// Asks for attribute data only when the symbol code defines attribute fields.
			// Afterwards, @name@ placeholders in the symbol's description are filled from the
			// collected data, and the result is written to BEM.
			if (Schritt.Werte.SY != null)
			{
				var sy = Projektmanager.Instanz.Einstellung.Globalparameter.GetSy(Schritt.Werte.SY);
				if (sy != null && sy.Sachdatenfelder != null && sy.Sachdatenfelder.Any())
				{
					frmSachdatenabfrage frm = new frmSachdatenabfrage(Schritt);
					if (await frm.ShowDialogAsync())
					{
						Schritt.Werte.lstSachdaten = frm.Ergebnis();
					}
				}

				// Bemerkung austauschen
				if (sy != null)
				{
					var bem = sy.Bezeichnung;
					if (bem.Contains("@"))
					{
						var Variablen = Funktionen.FindeVariableByRegEx(bem);
						_log.Information($"{Variablen.Count()} Variablen gefunden");
						foreach (string v in Variablen)
						{

							foreach (KeyValuePair<string, string> itm in Schritt.Werte.lstSachdaten)
							{
								// Keys match case-insensitively against the placeholder without
								// its @ signs. In the replacement value, "$" is doubled so
								// Regex.Replace does not read it as a group reference.
								if (itm.Key.ToLower() == v.ToLower().Trim('@'))
								{
									_log.Debug("Variable: " + v + " = " + itm.Key);
									bem = Regex.Replace(bem, Regex.Escape(v), (itm.Value ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
								}
							}
						}
						Schritt.Werte.BEM = bem;
					}
				}
			}

			return Schritt;
		}

		/// <summary>
		/// Returns 0 when no standard undulation table is set or the table identifier is not
		/// registered.
		/// </summary>
		public async static Task<double> GetGeoidVonStandard_Undulationstabelle(double Y,double X)
        {
			double GNSS_GEOID = 0;
			string tabellenkennung = Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_Undulationstabelle;

			if (tabellenkennung != null)
			{
				if (!string.IsNullOrWhiteSpace(tabellenkennung))
				{
					GeoidDatenbank db = null;
					if (Projektmanager.Instanz.Einstellung.Globalparameter.GeoidDatenbanken.TryGetValue(tabellenkennung, out db))
					{
						db.Open();
						GNSS_GEOID = await db.TabelleGeoId.GetHöheAsync(Y, X);
						await db.CloseAsync();
					}
				}
		    }
			return GNSS_GEOID;
		}
		/// <summary>
		/// Füllt ein Berechnungsschritt-Datensatz mit den Daten des Messergebnisses.
		/// </summary>
		public async static Task<BerechnungsschrittWerte?> FülleBerechnungsschrittAsync(BerechnungsschrittWerte berechnungsschrittWerte, Messergebnis messergebnis)
		{
			try
			{
				IXRITRA.Logging.SerilogExtension.TraceStart(Funktionen._log, "FülleBerechnungsschrittAsync");
				if (berechnungsschrittWerte != null)
				{
					// Inclined-pole values are only filled when the antenna has an IMU and IMU use
					// is enabled globally.
					berechnungsschrittWerte.SCHRAEG = App.Instance.GNSSAntenne.HatImu && Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.ImuVerwenden;
					if (berechnungsschrittWerte.SCHRAEG.HasValue && berechnungsschrittWerte.SCHRAEG.Value)
					{
						berechnungsschrittWerte.SCHRAEGRICHTUNG = (decimal)messergebnis.GemesseneKoordinate.ImuKompensation.Richtungswinkel;
						berechnungsschrittWerte.SCHRAEGWINKEL = (decimal)messergebnis.GemesseneKoordinate.ImuKompensation.Neigungswinkel;
					}
					var lage = messergebnis.GemesseneKoordinate;
					// GNSS_X/Y take the geographic coordinate, while X/Y take the projected
					// position.
					berechnungsschrittWerte.GNSS_X = (decimal)messergebnis.GemesseneKoordinate.GeografischeKoordinate.X;
					berechnungsschrittWerte.GNSS_Y = (decimal)messergebnis.GemesseneKoordinate.GeografischeKoordinate.Y;
					berechnungsschrittWerte.GNSS_Z = Convert.ToDecimal(lage.Z);
					berechnungsschrittWerte.X = Convert.ToDecimal(lage.X);
					berechnungsschrittWerte.Y = Convert.ToDecimal(lage.Y);
					berechnungsschrittWerte.GNSS_AH = (decimal)Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GPS_AH;
					// The terrain height is computed right after Z and the antenna height are set,
					// which suggests it uses those two values.
					await berechnungsschrittWerte.GeländeHöheBerechnenAsync();
					// GNSS_VRS is left untouched when the VRS text is not an integer.
					if (int.TryParse(messergebnis.VRS, out int i))
						berechnungsschrittWerte.GNSS_VRS = i;
					berechnungsschrittWerte.GNSS_VDOP = Convert.ToDecimal(messergebnis.VDOP);
					berechnungsschrittWerte.GNSS_HDOP = Convert.ToDecimal(messergebnis.HDOP);
					berechnungsschrittWerte.GNSS_PDOP = Convert.ToDecimal(messergebnis.PDOP);
					berechnungsschrittWerte.GNSS_SV = messergebnis.SV;
					berechnungsschrittWerte.GNSS_KQ2D = Convert.ToDecimal(messergebnis.KQ2D);
					berechnungsschrittWerte.GNSS_KQ3D = Convert.ToDecimal(messergebnis.KQ3D);
					berechnungsschrittWerte.GNSS_ANZEP = messergebnis.AnzahlEP;
					berechnungsschrittWerte.GNSS_DAT = messergebnis.DAT;
					berechnungsschrittWerte.DAT = messergebnis.DAT;
					return berechnungsschrittWerte;
				}
			}
			catch (Exception ex)
			{
				IXRITRA.Logging.SerilogExtension.Error(Funktionen._log, ex);
				(Shell.Current?.CurrentItem?.CurrentItem as IShellSectionController)?.PresentedPage.DisplayAlert("", ex.ToString(), NorbeTiaLT.Einstellungen.Konstanten.OK);
			}
			IXRITRA.Logging.SerilogExtension.TraceStop(Funktionen._log, "FülleBerechnungsschrittAsync");
			return null;
		}

		public static bool ImInternet()
		{
			IXRITRA.Logging.SerilogExtension.TraceStart(_log, "ImInternet");
			bool internet = Connectivity.NetworkAccess == NetworkAccess.Internet;
			_log.Information("Internet: " + internet);
			IXRITRA.Logging.SerilogExtension.TraceStop(_log, "ImInternet");
			return internet;
		}

		public static bool ImWifi()
		{
			IXRITRA.Logging.SerilogExtension.TraceStart(_log, "ImWifi");
			IEnumerable<ConnectionProfile> profiles = Connectivity.ConnectionProfiles;

			if (profiles.Contains(ConnectionProfile.WiFi))
			{
				Funktionen._log.Information("Wifi: on");
				IXRITRA.Logging.SerilogExtension.TraceStop(Funktionen._log, "ImWifi");
				return true;
			}
			else
			{
				Funktionen._log.Information("Wifi: off");
				IXRITRA.Logging.SerilogExtension.TraceStop(Funktionen._log, "ImWifi");
				return false;
			}
		}

		/// <summary>
		/// Zeigt eine Messag-Box und gibt true zurück wenn die OK/Ja-Taste gedruckt wurde.
		/// </summary>
		public async static Task<bool> DisplayAlertAsync(string Meldung, string OkText, string Abbruchtext = null)
		{
			bool Rückgabe = false;
			// Runs on the main thread so it can be called from background tasks. It returns false
			// when there is no main page. Without a cancel text, the result is always true once
			// the alert closes.
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				if (Application.Current.MainPage != null)
					if (!string.IsNullOrWhiteSpace(Abbruchtext))
						Rückgabe = await Application.Current.MainPage.DisplayAlert("", Meldung, OkText, Abbruchtext);
					else
					{
						await Application.Current.MainPage.DisplayAlert("", Meldung, OkText);
						Rückgabe = true;
					}
			});
			return Rückgabe;
		}

		public static double LimitValue(double value, double lowerLimit = double.NegativeInfinity, double upperLimit = double.PositiveInfinity)
		{
			if (value > upperLimit)
				return upperLimit;
			else if (value < lowerLimit)
				return lowerLimit;
			else
				return value;
		}
		public static int LimitValue(int value, int lowerLimit = -2147483648, int upperLimit = 2147483647)
		{
			if (value > upperLimit)
				return upperLimit;
			else if (value < lowerLimit)
				return lowerLimit;
			else
				return value;
		}

		/// <summary>
		/// Maps value to its fraction of the range [min, max]. For example, 15 in [10, 20] gives
		/// 0.5. Values outside the range give results below 0 or above 1, and min equal to max
		/// divides by zero.
		/// </summary>
		public static double Normalize(double value, double min, double max)
		{
			var result = (value - min) / (max - min);
			return result;
		}

		/// <summary>
		/// Returns the number of decimal digits. For example, 0 gives 1, 9 gives 1, and 1000 gives
		/// floor(3)+1 = 4.
		/// </summary>
		public static int IntLength(uint i)
		{
			if (i == 0)
				return 1;
			return (int)Math.Floor(Math.Log10(i)) + 1;
		}

		public static ImageSource GetSyImageSource(string SY, uint Size, eSVGColor color=eSVGColor.farbig, bool getInvisImageSourceIfNonFound=false)
        {
			try
			{
				var grafiksymbol = Konstanten.SymbolcodeGrafiken.Get(SY);
				if (grafiksymbol != null)
					return grafiksymbol.getAsImageSource(Size, color);
				else if (getInvisImageSourceIfNonFound)
					return GetEmpryImageSource(Size);
				else
					return null;
			}
			catch (Exception ex)
            {
				_log.Error(ex, "Bei Symbolcode " + SY);
			}
			return null;
		}
		public static ImageSource GetEmpryImageSource(uint Size)
        {
			// Size is in device-independent units. It is scaled by the density to pixels, so 24 at
			// density 2.0 gives a 48×48 transparent PNG.
			int Size2 = (int)(Size * DeviceDisplay.MainDisplayInfo.Density);
			byte[] data;
			using (SKBitmap image = new SKBitmap(Size2, Size2, false))
			{
				
				using (SKData d = image.Encode(SKEncodedImageFormat.Png, 0))
				{
					data = d.ToArray();
				}
			}
			// A new stream is created from the same bytes for every read, because the image may be
			// loaded more than once.
			ImageSource Rückgabe = ImageSource.FromStream(() => new MemoryStream(data));
			return Rückgabe;
		}


		public async static Task<bool> CheckForUpdateAsync(ContentPage page, bool überprüfungErzwingen)
		{

			// Update APK temporär Löschen
			try {
				// Any leftover update APK is removed before checking. Failures are ignored so the
				// check can still run.
				string appdata = IXRITRA.XF.Funktionen.Dateisystem.GetAppdataPath();
				string DownloadFileName = Path.Combine(appdata, "Update.apk");
				if(File.Exists(DownloadFileName))
				{
					File.Delete(DownloadFileName);
				}
			}
            catch (Exception)
            {

            }

			ApkUpdater.InstallationsModus = IXRITRA.XF.Klassen.Updater.InstallationsModus.Automatisch;
			if (IXRITRA.XF.Funktionen.Netzwerk.IsNetworkConnectionAvailable)
            {
				ApkUpdater apkUpdater = new ApkUpdater();
				// The updates lie in the web API's downloads folder, whose address is a setting
				// (WebApiClient.Adresse).
				apkUpdater.ServerBasePath = IXRITRA.Funktionen.WebApi.WebApiClient.Adresse + "downloads/";
				if (überprüfungErzwingen || apkUpdater.AutomatischUpdatePrüfung)
                {
					// The automatic check is switched off once it has run. A forced check always
					// runs and shows a progress indicator and a "latest version" note.
					apkUpdater.AutomatischUpdatePrüfung = false;
					frmProgress frmProgress = null;
					if (überprüfungErzwingen)
					{
						frmProgress = new frmProgress();
						frmProgress.Show("Updates werden untersucht");
					}
					ApkUpdateInfo updateInfo = await apkUpdater.IstUpdateVerfügbar();
					if (frmProgress != null)
						frmProgress.Close();

					// Returns true only when an update was found and the install dialog was shown.
					if (updateInfo.UpdateVerfügbar)
					{
						ctrlUpdateInstallieren ctrlUpdateInstaller = new ctrlUpdateInstallieren(apkUpdater, updateInfo);
						await ctrlUpdateInstaller.ShowDialog(page, true);
						return true;
					}
                    else
                    {
						if (überprüfungErzwingen)
							await Shell.Current.CurrentPage.DisplayAlert("", "Sie verwenden die neueste Version", "OK");
					}
				}
			}
			return false;
		}
	}
}
