using NorbeTiaLT.Einstellungen;
using NorbeTiaLT.Klassen;
using Serilog;
using System;
using System.Threading.Tasks;

namespace NorbeTiaLT
{
	public static class ExtensionException
	{
		/// <summary>
		/// Sets the customer name and licence signature on the email sink first, then logs the
		/// exception.
		/// </summary>
		public static void Ereignislog(this Exception ex)
		{
			IXRITRA.Logging.Sinks.GsEmailSink.Kunde.Name = Klassen.Konstanten.Lizenzprüfung.LizenzDatei?.Customer?.Name;
			IXRITRA.Logging.Sinks.GsEmailSink.Kunde.Lizenznummer = Klassen.Konstanten.Lizenzprüfung.LizenzDatei?.Signature;
			App.Log.Error(ex, "");
		}
		public static async Task DisplayAlertAsync(this Exception ex)
		{
			// Shows the full exception text, stack trace included.
			await App.Instance.MainPage.DisplayAlert("Fehler", ex.ToString(), Einstellungen.Konstanten.OK);
		}
	}
}
