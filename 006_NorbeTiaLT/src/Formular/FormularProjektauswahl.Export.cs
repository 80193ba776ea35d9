using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Formular.ViewCells;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular
{
	/// <summary>
	/// Der Export der Projektauswahl: die Zeilen sind ctrlProjektauswahlItemViewCell (Menü löschen/senden), und
	/// "exportieren" fragt Format und Ziel ab (ExtensionProjekt.ExportBenutzerabfrageAsync).
	/// </summary>
	public partial class FormularProjektauswahl
	{
		partial void ListenvorlageSetzen(ListView liste)
		{
			liste.ItemTemplate = new DataTemplate(typeof(ctrlProjektauswahlItemViewCell));
			_exportVorhanden = true;
		}

		partial void ProjektExportieren(Projekt projekt, ref Task aufgabe)
		{
			aufgabe = projekt.ExportBenutzerabfrageAsync();
		}
	}
}
