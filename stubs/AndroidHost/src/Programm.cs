// The console program of the start: dotnet run --project stubs/AndroidHost [file | norbetia://link]
using System;
using Android.Runtime;

namespace AndroidHost
{
	public static class Programm
	{
		public static int Main(string[] args)
		{
			Console.WriteLine("NorbeTiaLT (Datenordner " + HostSchnittstelle.Datenordner + ")");
			using (var sitzung = Sitzung.Starten(args))
			{
				Console.Write(sitzung.Bildschirm());
				while (!sitzung.Beendet)
				{
					Console.Write("> ");
					// the end of input leaves the app as quit does
					string zeile = Console.ReadLine() ?? "quit";
					if (zeile.Trim().Length == 0)
					{
						sitzung.AufRuheWarten();
						Console.Write(sitzung.Bildschirm());
						continue;
					}
					string fehler = sitzung.Eingabe(zeile);
					if (fehler != null)
						Console.WriteLine("! " + fehler);
					if (!sitzung.Beendet)
						Console.Write(sitzung.Bildschirm());
				}
			}
			Console.WriteLine("Ende.");
			return 0;
		}
	}
}
