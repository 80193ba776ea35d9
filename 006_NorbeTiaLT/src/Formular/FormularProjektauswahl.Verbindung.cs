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
			// The page is a static: open already (a project opened by a link while it is shown) it is not pushed
			// again; after a new start (a new App and Shell in the same process) it still hangs on the old Shell,
			// and a page with a parent can't be pushed.
			if (System.Linq.Enumerable.Contains(Navigation.NavigationStack, FormularVerbindungZurAntenne.Instanz))
				return;
			FormularVerbindungZurAntenne.Instanz.Parent = null;
			aufgabe = Navigation.PushAsync(FormularVerbindungZurAntenne.Instanz);
		}
	}
}
