/*
 * A contract for windows that start an asynchronous search for a term.
 */
using System.Threading.Tasks;

namespace NorbeTiaLT.Formular.FormularSuchen
{
	public interface iFensterSuche
	{
		Task StarteSucheAsync(string Suchbegriff);
	}
}
