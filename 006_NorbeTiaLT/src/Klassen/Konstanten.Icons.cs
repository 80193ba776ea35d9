// Die Icons der App als Dateibilder (Android-Drawables). Die Grafiken selbst fehlen im Repository:
// unter Resources/Icons liegt für jeden Namen ein leerer Platzhalter (1x1, durchsichtig).
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen
{
	public static partial class Konstanten
	{
		public static class Icons
		{
			private static FileImageSource Bild(string name) => new FileImageSource { File = name };

			public static FileImageSource HeaderAntenneEinrichten => Bild("Header_AntenneEinrichten");
			public static FileImageSource HeaderAppAktivieren => Bild("Header_AppAktivieren");
			public static FileImageSource HeaderProfilsammlung => Bild("Header_Profilsammlung");
			public static FileImageSource HeaderUniversalAuswahl => Bild("Header_UniversalAuswahl");

			public static class ABC
			{
				public static FileImageSource Hell => Bild("icon_abc_hell");
			}
			public static class Aktualisieren
			{
				public static FileImageSource Hell => Bild("icon_aktualisieren_hell");
			}
			public static class AktuellePosition
			{
				public static FileImageSource Hell => Bild("icon_aktuelle_position_hell");
			}
			public static class AltPunkt
			{
				public static FileImageSource Farbig => Bild("icon_alt_punkt_farbig");
			}
			public static class Bearbeiten
			{
				public static FileImageSource Dunkel => Bild("icon_bearbeiten_dunkel");
				public static FileImageSource Hell => Bild("icon_bearbeiten_hell");
			}
			public static class BluetoothEinstellungen
			{
				public static FileImageSource Hell => Bild("icon_bluetooth_einstellungen_hell");
			}
			public static class Close
			{
				public static FileImageSource Hell => Bild("icon_close_hell");
			}
			public static class DistoAn
			{
				public static FileImageSource Dunkel => Bild("icon_disto_an_dunkel");
				public static FileImageSource Hell => Bild("icon_disto_an_hell");
			}
			public static class Download
			{
				public static FileImageSource Hell => Bild("icon_download_hell");
			}
			public static class Duplizieren
			{
				public static FileImageSource Hell => Bild("icon_duplizieren_hell");
			}
			public static class Einstellungen
			{
				public static FileImageSource Hell => Bild("icon_einstellungen_hell");
			}
			public static class FixQualität
			{
				public static FileImageSource Hell => Bild("icon_fix_qualitaet_hell");
			}
			public static class Fixzustand0
			{
				public static FileImageSource Farbig => Bild("icon_fixzustand0_farbig");
			}
			public static class Fixzustand1
			{
				public static FileImageSource Farbig => Bild("icon_fixzustand1_farbig");
			}
			public static class Fixzustand2
			{
				public static FileImageSource Farbig => Bild("icon_fixzustand2_farbig");
			}
			public static class Fixzustand3
			{
				public static FileImageSource Farbig => Bild("icon_fixzustand3_farbig");
			}
			public static class Gallerie
			{
				public static FileImageSource Hell => Bild("icon_gallerie_hell");
			}
			public static class Haken
			{
				public static FileImageSource Hell => Bild("icon_haken_hell");
			}
			public static class Informationen
			{
				public static FileImageSource Hell => Bild("icon_informationen_hell");
			}
			public static class Kamera
			{
				public static FileImageSource Hell => Bild("icon_kamera_hell");
			}
			public static class Karte
			{
				public static FileImageSource Hell => Bild("icon_karte_hell");
			}
			public static class KonfigBearbeiten
			{
				public static FileImageSource Hell => Bild("icon_konfig_bearbeiten_hell");
			}
			public static class KontrollPunkt
			{
				public static FileImageSource Farbig => Bild("icon_kontroll_punkt_farbig");
			}
			public static class Label
			{
				public static FileImageSource Hell => Bild("icon_label_hell");
			}
			public static class Löschen_Mülleimer
			{
				public static FileImageSource Hell => Bild("icon_loeschen_muelleimer_hell");
			}
			public static class Maßband
			{
				public static FileImageSource Hell => Bild("icon_massband_hell");
			}
			public static class NeuerPunkt
			{
				public static FileImageSource Dunkel => Bild("icon_neuer_punkt_dunkel");
			}
			public static class NorbeTia
			{
				public static FileImageSource Farbig => Bild("icon_norbe_tia_farbig");
			}
			public static class Nordpfeil
			{
				public static FileImageSource Farbig => Bild("icon_nordpfeil_farbig");
			}
			public static class Offline
			{
				public static FileImageSource Hell => Bild("icon_offline_hell");
			}
			public static class Papierkorb
			{
				public static FileImageSource Hell => Bild("icon_papierkorb_hell");
			}
			public static class PfeilHoch
			{
				public static FileImageSource Farbig => Bild("icon_pfeil_hoch_farbig");
			}
			public static class PfeilLinks
			{
				public static FileImageSource Farbig => Bild("icon_pfeil_links_farbig");
				public static FileImageSource Hell => Bild("icon_pfeil_links_hell");
			}
			public static class PfeilRechts
			{
				public static FileImageSource Farbig => Bild("icon_pfeil_rechts_farbig");
				public static FileImageSource Hell => Bild("icon_pfeil_rechts_hell");
			}
			public static class PfeilRunter
			{
				public static FileImageSource Farbig => Bild("icon_pfeil_runter_farbig");
			}
			public static class Plus
			{
				public static FileImageSource Dunkel => Bild("icon_plus_dunkel");
				public static FileImageSource Hell => Bild("icon_plus_hell");
			}
			public static class PunktIgnorieren
			{
				public static FileImageSource Farbig => Bild("icon_punkt_ignorieren_farbig");
			}
			public static class Punktliste
			{
				public static FileImageSource Hell => Bild("icon_punktliste_hell");
			}
			public static class QRCode
			{
				public static FileImageSource Hell => Bild("icon_qrcode_hell");
			}
			public static class RoterPunkt
			{
				public static FileImageSource Farbig => Bild("icon_roter_punkt_farbig");
			}
			public static class RustDeskLogo
			{
				public static FileImageSource Hell => Bild("icon_rust_desk_logo_hell");
			}
			public static class Satellite
			{
				public static FileImageSource Hell => Bild("icon_satellite_hell");
			}
			public static class Schrägmessung
			{
				public static FileImageSource Hell => Bild("icon_schraegmessung_hell");
			}
			public static class Senden_Papierflieger
			{
				public static FileImageSource Hell => Bild("icon_senden_papierflieger_hell");
			}
			public static class Teilen_Punkte
			{
				public static FileImageSource Hell => Bild("icon_teilen_punkte_hell");
			}
			public static class Upload
			{
				public static FileImageSource Hell => Bild("icon_upload_hell");
			}
		}
	}
}
