using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NorbeTia.Treiber.NTRIP;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;
using IXRITRA.Logging;
using Serilog;

namespace NorbeTia.Treiber.GNSS.EMLID
{
	/// <summary>
	/// Diese Klasse repräsentiert die Antenne vom Typ EMLID RS3.
	/// </summary>
	public class EMLID_RS3_BT : BasisGNSS
	{
		/// <summary>
		/// Set by both constructors.
		/// </summary>
		private ILogger logger;

		/// <summary>
		/// String zur identifikation des Antennentreibers
		/// </summary>
		public const string AntennenTreiberBezeichnung = "EMLID RS3 BT";

		/// <summary>
		/// Liefert  <see cref="AntennenTreiberBezeichnung"/>.
		/// </summary>
		public override string Bezeichnung => AntennenTreiberBezeichnung;
		/// <summary>
		/// Liefert <seealso cref="eGNSSTreiber.EMLID_RS3_BT"/> zurück.
		/// </summary>
		public override eGNSSTreiber Treiber => eGNSSTreiber.EMLID_RS3_BT;

		/// <summary>
		/// Liefert <c>true</c>. Die EMLID RS3 BT unterstützt GPS.
		/// </summary>
		public override bool UnterstütztGPS => true;
		/// <summary>
		/// Liefert <c>true</c>. Die EMLID RS3 BT unterstützt Korrekturdaten.
		/// </summary>
		public override bool UnterstütztKorrekturDaten => true;
		/// <summary>
		/// Liefert <c>true</c>. Die EMLID RS3 BT unterstützt externe Korrekturdaten.
		/// </summary>
		public override bool UnterstütztExterneKorrekturDaten => true;
		/// <summary>
		/// Liefert <c>false</c>. Die EMLID RS3 BT unterstützt keine Batterie-Statusabfrage.
		/// </summary>
		public override bool UnterstütztBatterieStatus => false;

		/// <summary>
		/// Liefert <c>false</c>. Die EMLID RS3 BT unterstützt keine Netzinformationen.
		/// </summary>
		public override bool UnterstütztNetzInformation => false;

		/// <summary>
		/// Liefert <seealso cref="eModemArt.ApnUeberAntenne"/>
		/// </summary>
		public override eModemArt ArtDesModems => eModemArt.ApnUeberAntenne;

		/// <summary>
		/// Sockettyp. Die RS3-Antenne kommuniziert per BT.
		/// </summary>
		public iGsTextStreamSocket Socket { get; internal set; }

		/// <summary>
		/// The difference in antenna height between phase center 
		///		of L1 signals, measured by an antenna, 
		///		and the actual surface of that antenna (taking into 
		///		account the positions of both reference marks). 
		///		If the phase center is higher than the actual 
		///		surface the chipset offset needs to be subtracted from the measured height.
		///		(https://www.gim-international.com/content/article/new-methodology-testing-and-calibrating-gnss-antennas)
		///		(https://geo.table.tools/chipset-offsets)
		/// </summary>
		public override double ChipsatzOffset => 0.134;

		/// <summary>
		/// Liefert oder setzt die ElevationMask.
		/// </summary>
		public override int ElevationMask
		{
			// Always reports 15; values that are set are dropped.
			get { return 15; }
			set
			{ }
		}

		/// <summary>
		/// <c>true</c> .Die RS3 Antenne unterstützt die Erfassung der IMU-Daten.
		/// </summary>
		public override bool HatImu => true;

		/// <summary>
		/// Regex zur Auswertung, ob die Serielle Datenübertragung abgeschlossen ist.
		/// </summary>
		public override Regex RegexLetzterDatensatz { get; } = new Regex (@"^\$GNETC,");

		/// <summary>
		/// Parameterloser Konstruktor.
		/// </summary>
		public EMLID_RS3_BT() { logger = SerilogExtension.Logger.ForContext<EMLID_RS3_BT> (); }

		/// <summary>
		/// Konstruktor, bei dem die RTK-Verbindungsdaten kann haben werden.
		/// </summary>
		/// <param name="Socket"></param>
		/// <param name="APNProfil"></param>
		/// <param name="RTKProfil"></param>
		public EMLID_RS3_BT(iGsTextStreamSocket Socket, APNProfil APNProfil, RTKProfil RTKProfil)
		{
			// A null socket throws when the handler is attached below.
			logger = SerilogExtension.Logger.ForContext<EMLID_RS3_BT> ();
			this.Socket = Socket;
			this.Socket.TextEmpfangen += Socket_Autoreceive;
			this.APNProfil = APNProfil;
			this.RTKProfil = RTKProfil;
		}
		/// <summary>
		/// Event für das Empfangen von Socket-Daten für das Zurücklesen der NMEA0183-Zeichenkette. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Socket_Autoreceive(object sender, TextEmpfangenEventHandler e)
		{
			// Unlike the RS2 driver, lines go through the regex variant, with
			// RegexLetzterDatensatz matching a $GNETC line as the final record.
			SetNMEAEmpfangenMitRegex (e.Line);
		}

		/// <summary>
		/// Stößt die Konfiguration der Antenne an (APN und RTK).
		/// </summary>
		/// <returns></returns>
		private async Task AntenneKonfigurierenAsync()
		{
			// When the profile is stored on the antenna, no NTRIP client is started, but
			// RTKVerbindenAsync still marks corrections as connected.
			if(APNProfil.IstFestInAntenneHinterlegt)
				return;

			logger.Information ("AntenneKonfigurieren");
			Progress ("konfiguriere Antenne");

			//RTK
			if(NTRIPClient != null)
				NTRIPClient.StopNTRIP ();

			// The endpoint is resolved before the client is built; if this throws, the old stopped
			// client stays assigned.
			IPEndPoint endPoint = await RTKProfil.GetIPEndPointAsync();
			NTRIPClient = new NTRIPClient (endPoint, RTKProfil.Benutzername, RTKProfil.Kennwort, this);

			NTRIPClient.StartNTRIP (RTKProfil.Mountpoint);
		}


		/// <summary>
		/// Antennenverbindung trennen
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> AntenneTrennenAsync()
		{
			logger.Information ("AntenneTrennenAsync");
			if(Socket != null && AntenneVerbunden == true)
			{
				await RTKTrennenAsync ();
				// Cleared before closing, the same as in the RS2 driver.
				AntenneVerbunden = false;
				await Socket.CloseAsync ();
				return true;
			}
			else
				logger.Debug ("Antenne nicht verbunden, daher kann Antenne nicht getrennt werden");
			return false;
		}

		/// <summary>
		/// Herstellen der Antennenverbindung.
		/// </summary>
		/// <param name="cts"></param>
		/// <returns></returns>
		public override async Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts)
		{

			Progress ("Verbinde zur Antenne");
			logger.Information ("AntenneVerbindenAsync");
			if(Socket != null)
			{
				Progress ("Bluetooth-Verbindung herstellen");
				logger.Information ("Socket.OpenAsync");
				if(await Socket.OpenAsync ())
				{
					logger.Information ("Socket verbunden");
					AntenneVerbunden = true;
					logger.Information ("Antenne verbunden");
					return true;
				}
				else
				{
					logger.Information ("Antenne NICHT verbunden");
					return false;
				}
			}
			else
			{
				logger.Debug ("SOCKET = NULL");
				return false;
			}

		}
		/// <summary>
		/// RTK-Verbindung auf der Antenne trennen.
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> RTKTrennenAsync()
		{
			logger.Information ("RTKTrennenAsync");
			Progress ("Trenne NTRIP Daten");
			// Safe to call more than once; the client is cleared after stopping so it can't be
			// stopped twice.
			if(NTRIPClient != null)
			{ 
				NTRIPClient.StopNTRIP ();
				NTRIPClient = null;
			}
			KorrekturDatenVerbunden = false;

			return true;

		}

		/// <summary>
		/// RTK-Verbindung auf der Antenne herstellen.
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> RTKVerbindenAsync()
		{
			// Exceptions from configuring pass to the caller and leave KorrekturDatenVerbunden
			// unchanged.
			await AntenneKonfigurierenAsync ();
			// With NTRIP from the app the client sets this once the caster answered "ICY 200".
			if(APNProfil.IstFestInAntenneHinterlegt)
				KorrekturDatenVerbunden = true;
			return true;
		}

		/// <summary>
		/// Informationen der Antenne auslesen.
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> AntennenInformationenAuslesenAsync()
		{
			logger.Information ("AntennenInformationenAuslesen");

			return true;
		}


		/// <summary>
		/// RTCM-Daten an die Antenne senden.
		/// </summary>
		/// <param name="rtcmData"></param>
		/// <returns></returns>
		public override async Task SendRTCMDataAsync(byte[] rtcmData)
		{
			// Data is only written when a socket exists; otherwise it is dropped without notice.
			if(UnterstütztExterneKorrekturDaten && Socket != null)
				await Socket.Write (rtcmData);
		}
	}
}
