using System;
using System.IO;
using System.Threading.Tasks;
using IXRITRA.XF.Funktionen;
using NorbeTiaLT.Formular.Lizenz;
using Standard.Licensing;
using Xamarin.Essentials;

namespace NorbeTiaLT.Klassen
{
	public static partial class Konstanten
	{
		/// <summary>
		/// Die Lizenzprüfung: die gespeicherte Lizenz (Parameter/Lizenz.lic) gilt nur mit gültiger Signatur und dem
		/// Status "aktiv". Ohne gültige Lizenz öffnet die Prüfung frmLizenzEingabe; eine dort aktivierte Lizenz
		/// wird gespeichert, ohne sie wird die App beendet.
		/// </summary>
		public static class Lizenzprüfung
		{
			private const string PreferencesProduktschlüssel = "Produktschlüssel";

			private static string LizenzPfad => Path.Combine(Pfade.ParameterVerzeichnis, "Lizenz.lic");

			/// <summary>Die zuletzt geladene (gespeicherte) Lizenz, auch wenn sie ungültig ist; null ohne Lizenzdatei.</summary>
			public static License LizenzDatei { get; private set; }

			/// <summary>True bei einer Lizenz, die mehrere Geräte nacheinander nutzen (Attribut "floating").</summary>
			public static bool FloatingLizenz => string.Equals(LizenzDatei?.AdditionalAttributes.Get("floating"), "true", StringComparison.OrdinalIgnoreCase);

			/// <summary>Die Kennung dieser Installation; mit ihr wird eine Lizenz aktiviert.</summary>
			public static string GeräteID => Anwendung.InstallationsID();

			/// <summary>Der zuletzt verwendete Produktschlüssel (leer ohne).</summary>
			public static string ProduktSchlüssel => Preferences.Get(PreferencesProduktschlüssel, string.Empty) ?? string.Empty;

			private static bool IstGültig(License lizenz)
			{
				return lizenz != null
					&& lizenz.VerifySignature(IXRITRA.Funktionen.WebApi.Lizenz.Konstanten.ÖffentlicherLizenzSchlüssel)
					&& lizenz.AdditionalAttributes.Get("status") == "aktiv";
			}

			private static License LizenzLaden()
			{
				if (!File.Exists(LizenzPfad)) return null;
				try
				{
					return License.Load(File.ReadAllText(LizenzPfad));
				}
				catch (Exception ex)
				{
					App.Log?.Warning(ex, "Lizenzdatei nicht lesbar");
					return null;
				}
			}

			/// <summary>
			/// Prüft die gespeicherte Lizenz; ist sie nicht gültig, wird der Produktschlüssel erfragt und aktiviert.
			/// </summary>
			public static async Task DoLizenzprüfungAsync()
			{
				LizenzDatei = LizenzLaden();
				if (IstGültig(LizenzDatei)) return;

				App.Log?.Information("Keine gültige Lizenz, Lizenzeingabe wird geöffnet");
				var frm = new frmLizenzEingabe(ProduktSchlüssel);
				if (await frm.ShowDialogAsync() && frm.Lizenz != null)
				{
					File.WriteAllText(LizenzPfad, frm.Lizenz.ToString());
					LizenzDatei = frm.Lizenz;
					Preferences.Set(PreferencesProduktschlüssel, frm.Produktschlüssel);
					Preferences.Set("Lizenz.Kunde", frm.Lizenz.Customer?.Name ?? string.Empty);
					Preferences.Set("Lizenz.Lizenznummer", ProduktSchlüssel);
				}
				// Ohne gültige Lizenz geht es nicht weiter: die App wird beendet.
				if (!IstGültig(LizenzDatei))
					Anwendung.Close();
			}

			/// <summary>
			/// Gibt die Lizenz dieses Geräts frei: die gespeicherte Lizenz wird entfernt. False, wenn das nicht gelang.
			/// </summary>
			public static Task<bool> AbmeldenAsync()
			{
				try
				{
					if (File.Exists(LizenzPfad)) File.Delete(LizenzPfad);
					LizenzDatei = null;
					Preferences.Set("Lizenz.Kunde", string.Empty);
					Preferences.Set("Lizenz.Lizenznummer", string.Empty);
					return Task.FromResult(true);
				}
				catch (Exception ex)
				{
					App.Log?.Error(ex, "Lizenz freigeben");
					return Task.FromResult(false);
				}
			}
		}
	}
}
