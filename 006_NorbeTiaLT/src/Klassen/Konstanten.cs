using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.VisualStudio.Threading;
using Xamarin.Forms;

namespace NorbeTiaLT.Klassen
{
	/// <summary>
	/// Die Konstanten der App: Farben, Größen, Icons, Texte, Pfade und die Lizenzprüfung.
	/// </summary>
	public static partial class Konstanten
	{
		private static JoinableTaskFactory _joinableTaskFactory;

		/// <summary>
		/// Der gemeinsame JoinableTaskFactory. Sein JoinableTaskContext entsteht beim ersten Zugriff;
		/// die App greift im Konstruktor auf dem UI-Thread zuerst zu.
		/// </summary>
		public static JoinableTaskFactory JoinableTaskFactory
		{
			get
			{
				if (_joinableTaskFactory == null) _joinableTaskFactory = new JoinableTaskContext().Factory;
				return _joinableTaskFactory;
			}
		}

		/// <summary>Zahlen mit Komma (Grafikeigenschaften).</summary>
		public static readonly CultureInfo Kultur = new CultureInfo("de-DE");

		/// <summary>Zahlen mit Punkt als Dezimaltrenner.</summary>
		public static readonly CultureInfo Kultur2 = CultureInfo.InvariantCulture;

		/// <summary>Endung (klein, ohne Punkt) → MIME-Typ; wird beim Start um die Typen der Plattform ergänzt.</summary>
		public static readonly Dictionary<string, string> ExtensionMimeType = new Dictionary<string, string>();

		public static class StringFormate
		{
			public const string DatumStringFormat = "{0:dd.MM.yyyy HH:mm}";
		}

		public static class Farben
		{
			public static readonly Color AkzentFarbe = Color.FromHex("#FFC107");
			public static readonly Color Blau = Color.FromHex("#2196F3");
			public static readonly Color ControlHintergrundfarbe = Color.FromHex("#2B2B2B");
			public static readonly Color ControlHintergrundfarbe2 = Color.FromHex("#3C3C3C");
			public static readonly Color FensterHintergrundfarbe = Color.FromHex("#1C1C1C");
			public static readonly Color Grün = Color.FromHex("#43A047");
			public static readonly Color Lila = Color.FromHex("#8E24AA");
			public static readonly Color Magenta = Color.FromHex("#FF00FF");
			public static readonly Color Orange = Color.FromHex("#FB8C00");
			public static readonly Color Rot = Color.FromHex("#E53935");
			public static readonly Color Schwarz = Color.Black;
			public static readonly Color TextFarbeDunkel = Color.FromHex("#1C1C1C");
			public static readonly Color TextFarbeHell = Color.FromHex("#F5F5F5");
			public static readonly Color TextFarbeHell2 = Color.FromHex("#B0B0B0");
			public static readonly Color Weiß = Color.White;

			public static class Punktinformationen
			{
				public static readonly Color Titel = AkzentFarbe;
				public static readonly Color Beschreibung = TextFarbeHell;
			}

			public static class Verläufe
			{
				/// <summary>Verlauf von oben (die Farbe) nach unten (die Fensterhintergrundfarbe).</summary>
				public static Brush GetHellDunkelVerlauf(Color farbe)
				{
					return new LinearGradientBrush(new GradientStopCollection
					{
						new GradientStop(farbe, 0f),
						new GradientStop(FensterHintergrundfarbe, 1f)
					}, new Point(0, 0), new Point(0, 1));
				}
			}
		}

		public static class Größen
		{
			public const int RiesigerButton = 90;
			public const int GroßerButton = 60;
			public const int StandardButton = 45;
			public const int KleinerButton = 35;
			public const int Spacing = 10;
			public const int CornerRadius = 10;
			public const int HorizontalDopHeight = 40;
			public const int StandardRowHeight = 50;
			public const int ListIconSize = 32;
			public const int FirstColumenWidth = 120;
			public static readonly Thickness MarginLinksRechts = new Thickness(Spacing, 0, Spacing, 0);
			public static readonly Thickness MarginLinksRechtsUnten = new Thickness(Spacing, 0, Spacing, Spacing);
			public static readonly Thickness MarginLinksRechtsObenUnten = new Thickness(Spacing, Spacing, Spacing, Spacing);
		}

		/// <summary>
		/// Verzeichnisse und Dateien der App im Datenordner ($NORBETIA_DATA, sonst ~/.local/share/NorbeTiaLT).
		/// Verzeichnisse werden beim Abruf angelegt.
		/// </summary>
		public static class Pfade
		{
			public static string Datenordner
			{
				get
				{
					string pfad = Environment.GetEnvironmentVariable("NORBETIA_DATA");
					if (string.IsNullOrEmpty(pfad))
						pfad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "NorbeTiaLT");
					return pfad;
				}
			}

			private static string Verzeichnis(string name)
			{
				string pfad = Path.Combine(Datenordner, name);
				Directory.CreateDirectory(pfad);
				return pfad;
			}

			public static string ParameterVerzeichnis => Verzeichnis("Parameter");
			public static string Projektverzeichnis => Verzeichnis("Projekte");
			public static string vLog => Verzeichnis("Log");
			public static string vDaten => Verzeichnis("Daten");
			public static string TempPath => Verzeichnis("Temp");
			public static string NMEALogDatei => Path.Combine(vLog, "NMEA.log");
		}
	}
}
