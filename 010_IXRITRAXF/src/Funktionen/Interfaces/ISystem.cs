using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Color = System.Drawing.Color;

namespace IXRITRA.XF.Funktionen.Interfaces
{
	/// <summary>
	/// Platform functions of the library (Android: IXRITRAXamarinSystemImplementation), reached
	/// through DependencyService.
	/// </summary>
	public interface ISystem
	{
		string InstallationsID { get; }
		void Beenden();

		void SetNavigationBarColor(Color Farbe);
		void SetStatusBarColor(Color Farbe, bool resetWindowBackgroundDrawable = false);
		void SetStatusBarColor(Color Farbe);
		void SetStatusBarColor(params string[] farben);
		void SetStatusBarColor(params Color[] farben);
		void SetStatusBarGradientDrawable(Color greenColor, int batteryPercentage = 0);

		void Toast(string Nachricht);
		Task<string> SpracheZuText(string Beschreibung);

		bool IsPlayStoreInstallation();
		bool IstAnwendungInstalliert(string url);
		void AnwendungStarten(string url);
		void AnwendungStarten(string url, Dictionary<string, string> keyValues);
		bool UpdateÜberIXRITRAUpdaterStarten();

		bool IsAutoTimeEnabled();
		void DatumUhrzeitSystemEinstellungen();

		string GetPrivateExternalAppDataPath();
		string GetPrivateExternalTempPath();

		HttpClientHandler GetIgnoreSSLClientHandler();
		void BluetoothSystemEinstellungen();
		bool IsWifiEnabled();
		string GetSSID();
		void SetWifiEnabled(bool value);
		Netzwerk.eNetzwerkStatus getNetzwerkStatus();

		bool IsGPSEnabled();
		bool GpsEinstellungsFensterZeigen();
	}
}
