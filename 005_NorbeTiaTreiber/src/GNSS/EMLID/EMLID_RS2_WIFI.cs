using System;
using System.Threading;
using System.Threading.Tasks;
using NorbeTia.Treiber.Socket;

namespace NorbeTia.Treiber.GNSS.EMLID
{
	/// <summary>
	/// GNSS-Antenne EMLID RS2 mit WIFI- Verbindung.
	/// </summary>
	public class EMLID_RS2_WIFI : BasisGNSS
	{
		/// <summary>
		/// String zur identifikation des Antennentreibers
		/// </summary>
		public const string AntennenTreiberBezeichnung = "EMLID RS2 WIFI";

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
		/// Liefert den GNSS-Treiber, in diesem Fall den <seealso cref="eGNSSTreiber.EMLID_RS2_WIFI"/>.
		/// </summary>
		public override eGNSSTreiber Treiber => eGNSSTreiber.EMLID_RS2_WIFI;
		/// <summary>
		/// Liefert <seealso cref="AntennenTreiberBezeichnung"/>.
		/// </summary>
		public override string Bezeichnung => AntennenTreiberBezeichnung;
		/// <summary>
		/// Liefert <c>true</c>. Der RS2 WIFI unterstützt GPS.
		/// </summary>
		public override bool UnterstütztGPS => true;
		/// <summary>
		/// Liefert  <c>true</c>. Der RS2 WIFI unterstützt Korrekturdaten.
		/// </summary>
		public override bool UnterstütztKorrekturDaten => true;
		/// <summary>
		/// Liefert <c>false</c>. Der RS2 WIFI unterstützt keine Batterie-Statusabfrage.
		/// </summary>
		public override bool UnterstütztBatterieStatus => false;

		/// <summary>
		/// Liefert <c>false</c>. Der RS2 WIFI unterstützt keine Netzinformationen.
		/// </summary>
		public override bool UnterstütztNetzInformation => false;

		/// <summary>
		/// Liefert <seealso cref="eModemArt.ApnUeberAntenne"/>
		/// </summary>
		public override eModemArt ArtDesModems => eModemArt.ApnUeberAntenne;

		/// <summary>
		/// Liefert <seealso cref="eVerbindungsart.TCPIP"/>.
		/// </summary>
		public override eVerbindungsart Verbindungsart => eVerbindungsart.TCPIP;

		/// <summary>
		/// Unterstützt keine externe Versorgung mit Korrekturdaten.
		/// </summary>
		public override bool UnterstütztExterneKorrekturDaten => false;


		/// <summary>
		/// Socket-Verbindung zur Antenne.
		/// </summary>
		public iGsTextStreamSocket Socket { get; internal set; }


		/// <summary>
		/// Parameterloser Konstruktor
		/// </summary>
		public EMLID_RS2_WIFI()
		{

		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="Socket"><seealso cref="iGsTextStreamSocket"/></param>
		public EMLID_RS2_WIFI(iGsTextStreamSocket Socket)
		{
			// A null socket throws here when the handler is attached.
			this.Socket = Socket;
			this.Socket.TextEmpfangen += Socket_TextEmpfangen;
		}

		/// <summary>
		/// Event, wenn Daten empfangen wurden.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Socket_TextEmpfangen(object sender, TextEmpfangenEventHandler e)
		{
			// Each line received from the socket is passed on as an NMEA message.
			SetNMEAEmpfangen(e.Line);
		}

		/// <summary>
		/// Liefert als String die <seealso cref="Bezeichnung"/>.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Bezeichnung;
		}

		/// <summary>
		/// Antenne trennen
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> AntenneTrennenAsync()
		{
			// Reports false when there is no socket or the antenna is not marked connected, so a
			// second call does nothing.
			if(Socket != null && AntenneVerbunden == true)
			{
				// The flag is cleared before closing, so the antenna counts as disconnected even
				// if CloseAsync fails.
				AntenneVerbunden = false;
				await Socket.CloseAsync ();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Antenne verbinden
		/// </summary>
		/// <param name="cts"></param>
		/// <returns></returns>
		public override async Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts)
		{
			// Without a socket, such as after the parameterless constructor, connecting always
			// fails.
			if(Socket != null)
			{ 
				if(await Socket.OpenAsync ())
				{
					// Only set after the socket opens successfully.
					AntenneVerbunden = true;
					return true;
				}
				else
					return false;
			}
			else
				return false;
		}

		/// <summary>
		/// RTK-Verbindung trennen
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> RTKTrennenAsync()
		{
			// Reports success without doing any work. The RTK and information methods below do the
			// same.
			return true;
		}

		/// <summary>
		/// RTK-Verbindung herstellen
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> RTKVerbindenAsync()
		{
			return true;
		}

		/// <summary>
		/// Antenneninformationen auf der Antenne auslesen
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> AntennenInformationenAuslesenAsync()
		{
			return true;
		}

		/// <summary>
		/// rtcm-Daten senden. Wird vom RS2 WIFI nicht unterstützt.
		/// </summary>
		/// <param name="rtcmData"></param>
		/// <returns></returns>
		public override Task SendRTCMDataAsync(byte[] rtcmData)
		{
			// Completes right away and drops the data, which fits UnterstütztExterneKorrekturDaten
			// being false.
			return Task.CompletedTask;
		}
	}
}
