using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JallaTia.Data.Fremdprogramm;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Controls;
using NorbeTiaLT.Formular.ViewCells;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular
{
	/// <summary>
	/// Die erste Seite: die Projekte des Projektverzeichnisses (Projektmanager.Projekts, zuletzt bearbeitete
	/// zuerst). Ein Projekt wird angelegt (Symbolleiste "neu"), per Tippen geöffnet, exportiert oder gelöscht;
	/// ein geöffnetes Projekt führt weiter zur Verbindung mit der Antenne.
	/// </summary>
	public partial class FormularProjektauswahl : GsMobileLitePage
	{
		public static FormularProjektauswahl Current { get; private set; }

		private readonly Serilog.ILogger Log = App.Log.ForContext<FormularProjektauswahl>();
		private readonly ListView lstProjekte;

		public FormularProjektauswahl()
		{
			Current = this;
			Title = Texte.PromptTitelProjektAuswählen;

			lstProjekte = new ListView
			{
				ItemsSource = Projektmanager.Instanz.Projekts,
				ItemTemplate = new DataTemplate(() => new ViewCell { View = new ctrlProjektauswahlItem() }),
				HasUnevenRows = true,
				BackgroundColor = Farben.FensterHintergrundfarbe,
				SeparatorColor = Farben.ControlHintergrundfarbe2
			};
			// With the export (FormularProjektauswahl.Export.cs) the rows are ctrlProjektauswahlItemViewCell,
			// whose menu holds delete and send.
			ListenvorlageSetzen(lstProjekte);
			lstProjekte.ItemTapped += LstProjekte_ItemTapped;
			// in a panel: popups (GsPopup, e.g. the all-files access popup of the start) are hosted in the page's layout
			Content = new Grid { Children = { lstProjekte } };

			ToolbarItems.Add(new ToolbarItem(Texte.AllgemeinNeu, Icons.Plus.Hell, () => _ = JoinableTaskFactory.RunAsync(NeuesProjektAsync)));
		}

		private void LstProjekte_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			lstProjekte.SelectedItem = null;
			if (e.Item is Projekt projekt)
				_ = JoinableTaskFactory.RunAsync(() => ProjektAktionAsync(projekt));
		}

		/// <summary>
		/// Fragt, was mit dem getippten Projekt geschehen soll: öffnen, exportieren oder löschen.
		/// </summary>
		internal async Task ProjektAktionAsync(Projekt projekt)
		{
			var aktionen = new List<string> { Texte.Öffnen };
			if (_exportVorhanden) aktionen.Add(Texte.Exportieren);
			string erg = await DisplayActionSheet(projekt.Bezeichnung, Texte.AllgemeinAbbruch, Texte.AllgemeinLöschen, aktionen.ToArray());
			if (erg == Texte.Öffnen)
				await ProjektLadenAsync(projekt.Bezeichnung);
			else if (erg == Texte.Exportieren)
			{
				Task export = null;
				ProjektExportieren(projekt, ref export);
				if (export != null) await export;
			}
			else if (erg == Texte.AllgemeinLöschen)
				await ProjektLöschenAsync(projekt);
		}

		/// <summary>
		/// Fragt die Bezeichnung ab, legt das Projekt an und öffnet es.
		/// </summary>
		internal async Task NeuesProjektAsync()
		{
			string bezeichnung = await DisplayPromptAsync(Texte.AllgemeinNeu, Texte.LabelBezeichnung, Texte.AllgemeinOK, Texte.AllgemeinAbbruch);
			if (string.IsNullOrWhiteSpace(bezeichnung)) return;
			bezeichnung = bezeichnung.Trim();
			Projekt p;
			try
			{
				p = await Projektmanager.Instanz.ErstelleNeuesProjektAsync(bezeichnung);
			}
			catch (ArgumentException)
			{
				await DisplayAlert(Texte.AllgemeinFehler, "Ungültiger Projektname", Texte.AllgemeinOK);
				return;
			}
			if (Projektmanager.Instanz.ImportAbgebrochen()) return;
			await ProjektLadenAsync(p.Bezeichnung);
		}

		internal async Task ProjektLöschenAsync(Projekt projekt)
		{
			bool erg = await DisplayAlert(Texte.EmtyString, string.Format(Texte.ProjektLöschen, projekt.Bezeichnung), Texte.AllgemeinJaUnwiderruflich, NorbeTiaLT.Einstellungen.Konstanten.NEIN);
			if (erg)
				await Projektmanager.Instanz.ProjektLöschenAsync(projekt);
		}

		/// <summary>
		/// Macht das Projekt dieser Bezeichnung zum aktiven Projekt und öffnet die Verbindung zur Antenne.
		/// </summary>
		public async Task ProjektLadenAsync(string Bezeichnung)
		{
			Log.Information("ProjektLadenAsync {Bezeichnung}", Bezeichnung);
			Projekt projekt = Projektmanager.Instanz.Projekts.FirstOrDefault(x => x.Bezeichnung == Bezeichnung);
			if (projekt == null)
			{
				Log.Warning("Projekt {Bezeichnung} nicht gefunden", Bezeichnung);
				return;
			}
			await Projektmanager.Instanz.SetAktivesProjektAsync(projekt);
			Task weiter = null;
			VerbindungZurAntenneÖffnen(ref weiter);
			if (weiter != null) await weiter;
		}

		private bool _exportVorhanden = false;

		/// <summary>Setzt die Zeilenvorlage mit Export-Menü (FormularProjektauswahl.Export.cs).</summary>
		partial void ListenvorlageSetzen(ListView liste);

		/// <summary>Startet den Export des Projekts (FormularProjektauswahl.Export.cs).</summary>
		partial void ProjektExportieren(Projekt projekt, ref Task aufgabe);

		/// <summary>Öffnet die Verbindung zur Antenne (FormularProjektauswahl.Verbindung.cs).</summary>
		partial void VerbindungZurAntenneÖffnen(ref Task aufgabe);

		/// <summary>
		/// Legt das Projekt eines Auftrags aus einem Fremdprogramm an (Bezeichnung: die interne Auftragsnummer ohne
		/// ihre ersten zwei Zeichen), merkt den Auftrag im Projekt (Parameter "GTG_Fremdprogramm_Command", für den
		/// Export zurück) und öffnet es.
		/// </summary>
		public async Task ProjektAnlegenAsync(GTG_Fremdprogramm_Command gfc)
		{
			string nummer = gfc?.Auftrag?.AuftragsnummerIntern;
			if (string.IsNullOrWhiteSpace(nummer) || nummer.Length <= 2) return;
			Projekt p = await Projektmanager.Instanz.ErstelleNeuesProjektAsync(nummer.Substring(2));
			if (Projektmanager.Instanz.ImportAbgebrochen()) return;
			await p.OpenAsync();
			await p.Parameter.SetParameterAsync("GTG_Fremdprogramm_Command", gfc.AsJson());
			await p.CloseAsync();
			await ProjektLadenAsync(p.Bezeichnung);
		}
	}
}
