// Not an Android type: the hook through which the stand-ins of Mono.Android, Xamarin.Essentials and
// Xamarin.Forms.Platform.Android reach the host's text screen (its text screen sets these).
using System;
using System.Threading.Tasks;

namespace Android.Runtime
{
	public static class HostSchnittstelle
	{
		/// <summary>Shows a line on the text screen (toast, notification, shared file, opened link).</summary>
		public static Action<string> Melden { get; set; } = text => Console.WriteLine(text);

		/// <summary>Asks the user for one line (a file path, spoken text, ...); null when nothing is given.</summary>
		public static Func<string, Task<string>> Erfragen { get; set; } = frage => Task.FromResult<string>(null);

		/// <summary>Shows a dialog with buttons; the answer is the chosen button's text, null when cancelled.</summary>
		public static Func<string, string, string[], Task<string>> Auswählen { get; set; } =
			(titel, text, knöpfe) => Task.FromResult<string>(null);

		/// <summary>Whether the app's permissions are granted; when not, the first request grants them, as a user would.</summary>
		public static bool BerechtigungenErteilt { get; set; } = true;

		/// <summary>
		/// Whether the app holds all-files access (MANAGE_EXTERNAL_STORAGE); granted unless withheld. The system's
		/// settings page for it grants it, as the user would there.
		/// </summary>
		public static bool AlleDateienZugriff { get; set; } = true;

		/// <summary>Called when the app ends its task (FinishAffinity).</summary>
		public static Action Beenden { get; set; } = () => { };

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

		/// <summary>Runs an action on the main looper (the UI thread), or at once without one.</summary>
		public static void AufUiThread(Action aktion)
		{
			var looper = Android.OS.Looper.MainLooper;
			if (looper == null || looper.IsCurrentThread)
				aktion();
			else
				new Android.OS.Handler(looper).Post(aktion);
		}
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	public static class ResourceIdManager
	{
		/// <summary>Resource ids are constants here; nothing to update.</summary>
		public static void UpdateIdValues()
		{
		}
	}
}
