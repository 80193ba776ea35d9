using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AndroidHost;
using IXRITRA.Funktionen.WebApi;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace NorbeTiaLT.Tests.Start
{
	// The app as the host starts it (stubs/AndroidHost's Sitzung: UI thread, new MainActivity(), OnCreate, OnStart,
	// OnResume), in a data folder of the test run, with the web API stand-in on a free port. The licence check
	// stays in force, so after the start the licence page is shown; the tests work behind it.
	public static class AppStart
	{
		[ModuleInitializer]
		internal static void Datenordner()
		{
			Environment.SetEnvironmentVariable("NORBETIA_DATA", Path.Combine(Path.GetTempPath(), "nt-test-" + Guid.NewGuid().ToString("N")));
		}

		static WebApplication webApi;

		/// <summary>Starts the app (args as on the host's command line) and waits until it is idle.</summary>
		public static Sitzung Starten(params string[] argumente)
		{
			if (webApi == null)
			{
				webApi = Task.Run(() => WebApi.WebApiServer.StartAsync(Path.Combine(Environment.GetEnvironmentVariable("NORBETIA_DATA"), "WebApi"), 0)).GetAwaiter().GetResult();
				WebApiClient.Adresse = webApi.Urls.First() + "/";
			}
			return Sitzung.Starten(argumente, () =>
			{
				// The app's JoinableTaskFactory is made once per process, bound to the UI thread it is made on; each start
				// here has a UI thread of its own, so it is made anew on it (else the bodies the app runs with RunAsync
				// resume off the UI thread in every later start, and their page changes race the UI thread).
				typeof(NorbeTiaLT.Klassen.Konstanten).GetField("_joinableTaskFactory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
				_ = NorbeTiaLT.Klassen.Konstanten.JoinableTaskFactory;
				return new NorbeTiaLT.Droid.MainActivity();
			});
		}

		/// <summary>The number of the first screen element whose line holds the text.</summary>
		public static int Nummer(string schirm, string text)
		{
			var zeile = schirm.Split('\n').First(z => z.Contains(text) && z.Contains(':'));
			return int.Parse(zeile.Substring(0, zeile.IndexOf(':')).Trim());
		}

		/// <summary>Runs an async step of the app on its UI thread and waits for it.</summary>
		public static T Ausführen<T>(this Sitzung sitzung, Func<Task<T>> f)
		{
			Task<T> t = sitzung.AufUi(f);
			sitzung.AufRuheWarten();
			return t.GetAwaiter().GetResult();
		}
	}

	[CollectionDefinition("Xamarin.Forms headless", DisableParallelization = true)]
	public class XamarinFormsHeadless { }
}
