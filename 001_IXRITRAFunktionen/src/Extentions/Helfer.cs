using Microsoft.VisualStudio.Threading;

namespace IXRITRA.Funktionen.Extentions
{
	/// <summary>
	/// Statische Hilfen für alle Teile
	/// </summary>
	public static class Helfer
	{
		/// <summary>
		/// Eine JoinableTaskFactory mit eigenem Kontext, geteilt von allen Nutzern (auch NorbeTia.Treiber.Helfer)
		/// </summary>
		public static JoinableTaskFactory JoinableTaskFactory = new JoinableTaskFactory(new JoinableTaskContext());
	}
}
