using System.Threading.Tasks;

namespace NorbeTiaLT.Formular
{
	/// <summary>
	/// Ein geöffnetes Projekt führt weiter zur Verbindung mit der Antenne (und von dort zur Karte).
	/// </summary>
	public partial class FormularProjektauswahl
	{
		partial void VerbindungZurAntenneÖffnen(ref Task aufgabe)
		{
			aufgabe = Navigation.PushAsync(FormularVerbindungZurAntenne.Instanz);
		}
	}
}
