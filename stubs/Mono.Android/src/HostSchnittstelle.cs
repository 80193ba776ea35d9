// Not an Android type: the hook through which the stand-ins of Mono.Android, Xamarin.Essentials and
// Xamarin.Forms.Platform.Android reach the host's text screen (stubs/AndroidHost sets it).
using System;
using System.Threading.Tasks;

namespace Android.Runtime
{
	public static class HostSchnittstelle
	{
		/// <summary>Shows a line on the text screen (toast, notification, shared file, opened link).</summary>
		public static Action<string> Melden { get; set; } = text => Console.WriteLine(text);

		/// <summary>Asks the user for one line (a file path, ...); null when nothing is given.</summary>
		public static Func<string, Task<string>> Erfragen { get; set; } = frage => Task.FromResult<string>(null);

		/// <summary>The data folder: $NORBETIA_DATA, default ~/.local/share/NorbeTiaLT.</summary>
		public static string Datenordner
		{
			get
			{
				string ordner = Environment.GetEnvironmentVariable("NORBETIA_DATA");
				if (string.IsNullOrEmpty(ordner))
					ordner = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "NorbeTiaLT");
				System.IO.Directory.CreateDirectory(ordner);
				return ordner;
			}
		}

		/// <summary>A folder below the data folder, created on first use.</summary>
		public static string Unterordner(string name)
		{
			string ordner = System.IO.Path.Combine(Datenordner, name);
			System.IO.Directory.CreateDirectory(ordner);
			return ordner;
		}
	}
}
