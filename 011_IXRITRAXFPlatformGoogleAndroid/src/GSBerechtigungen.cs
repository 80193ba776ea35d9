using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace IXRITRA.XF.Platform.GoogleAndroid
{
	/// <summary>
	/// The main window of an app whose start waits for its permissions.
	/// </summary>
	public interface IHauptfenster
	{
		Activity activity { get; }

		void AppStarten();
	}

	/// <summary>
	/// Checks the app's Android permissions and asks for the missing ones; once the user has granted
	/// them, the main window starts the app (AppStarten).
	/// </summary>
	public class GSBerechtigungen
	{
		private const int RequestCode = 4711;

		public static List<string> NorbeTiaBerechtigungen { get; } = new List<string>
		{
			"android.permission.ACCESS_FINE_LOCATION",
			"android.permission.ACCESS_COARSE_LOCATION",
			"android.permission.BLUETOOTH",
			"android.permission.BLUETOOTH_ADMIN",
			"android.permission.CAMERA",
			"android.permission.READ_EXTERNAL_STORAGE",
			"android.permission.WRITE_EXTERNAL_STORAGE",
		};

		private IHauptfenster _hauptfenster;

		public void Init(IHauptfenster hauptfenster)
		{
			_hauptfenster = hauptfenster;
		}

		/// <summary>
		/// True when all are granted. Otherwise the missing ones are requested (unless nurPrüfen) and the
		/// answer comes to OnRequestPermissionsResult.
		/// </summary>
		public bool RechteÜberprüfenUndGgfSetzen(List<string> Rechte, bool nurPrüfen)
		{
			var fehlende = Rechte.Distinct()
				.Where(r => ContextCompat.CheckSelfPermission(_hauptfenster.activity, r) != Permission.Granted)
				.ToArray();
			if (fehlende.Length == 0)
				return true;
			if (!nurPrüfen)
				ActivityCompat.RequestPermissions(_hauptfenster.activity, fehlende, RequestCode);
			return false;
		}

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			if (requestCode != RequestCode)
				return;
			if (grantResults.All(g => g == Permission.Granted))
			{
				_hauptfenster.AppStarten();
				return;
			}
			using (var builder = new AlertDialog.Builder(_hauptfenster.activity))
			{
				builder.SetTitle("Berechtigungen");
				builder.SetMessage("Ohne die angefragten Berechtigungen kann die App nicht starten.");
				builder.SetPositiveButton("Erneut fragen", (s, e) => RechteÜberprüfenUndGgfSetzen(permissions.ToList(), false));
				builder.SetNegativeButton("Beenden", (s, e) => _hauptfenster.activity.FinishAffinity());
				builder.Create().Show();
			}
		}
	}
}
