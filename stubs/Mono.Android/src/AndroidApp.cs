// Stand-in for Android.App of Mono.Android: the activity with its life cycle (driven by stubs/AndroidHost),
// the application context, alert dialogs and notifications, which are shown on the host's text screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string RoundIcon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string DataScheme { get; set; }
		public string[] DataSchemes { get; set; }
		public string DataHost { get; set; }
		public string DataMimeType { get; set; }
		public string[] DataPathPatterns { get; set; }
		public string[] Categories { get; set; }
	}

	public class Application : Context
	{
		private static readonly Application _kontext = new Application();

		public static Context Context => _kontext;
	}

	public class Activity : Context
	{
		public override Context ApplicationContext => Application.Context;

		public ScreenOrientation RequestedOrientation { get; set; }

		public Intent Intent { get; set; }

		public Android.Views.Window Window { get; } = new Android.Views.Window();

		public int ThemeResId { get; private set; }

		public bool IsFinishing { get; private set; }

		public void SetTheme(int resId)
		{
			ThemeResId = resId;
		}

		/// <summary>Ends the app: the host leaves its loop.</summary>
		public void FinishAffinity()
		{
			IsFinishing = true;
			HostSchnittstelle.Beenden();
		}

		/// <summary>Speech input (RecognizerIntent) is typed on the text screen; other activities only show.</summary>
		public void StartActivityForResult(Intent intent, int requestCode)
		{
			if (intent.Action == Android.Speech.RecognizerIntent.ActionRecognizeSpeech)
			{
				string frage = intent.GetStringExtra(Android.Speech.RecognizerIntent.ExtraPrompt) ?? "Spracheingabe";
				HostSchnittstelle.Erfragen("Spracheingabe: " + frage).ContinueWith(t =>
				{
					string text = t.Result;
					var antwort = new Intent();
					if (text != null)
						antwort.PutStringArrayListExtra(Android.Speech.RecognizerIntent.ExtraResults, new List<string> { text });
					HostSchnittstelle.AufUiThread(() => OnActivityResult(requestCode, text == null ? Result.Canceled : Result.Ok, antwort));
				});
				return;
			}
			StartActivity(intent);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
		}

		/// <summary>Host entry points: Android calls the protected life cycle methods this way.</summary>
		public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

		public void PerformStart() => OnStart();

		public void PerformResume() => OnResume();

		public void PerformPause() => OnPause();

		public void PerformStop() => OnStop();

		public void PerformDestroy() => OnDestroy();

		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
	}

	public class AlertDialog : Java.Lang.Object
	{
		private readonly string _titel;
		private readonly string _text;
		private readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> _knöpfe;

		private AlertDialog(string titel, string text, List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> knöpfe)
		{
			_titel = titel;
			_text = text;
			_knöpfe = knöpfe;
		}

		/// <summary>Shown on the text screen; the chosen button's handler runs on the UI thread.</summary>
		public void Show()
		{
			HostSchnittstelle.Auswählen(_titel, _text, _knöpfe.Select(k => k.Key).ToArray()).ContinueWith(t =>
			{
				int index = _knöpfe.FindIndex(k => k.Key == t.Result);
				if (index >= 0)
					HostSchnittstelle.AufUiThread(() => _knöpfe[index].Value?.Invoke(this, new DialogClickEventArgs(index == 0 ? -1 : -2)));
			});
		}

		public class Builder : Java.Lang.Object
		{
			private string _titel;
			private string _text;
			private readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> _knöpfe = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

			public Builder(Context context)
			{
			}

			public Builder SetTitle(string title)
			{
				_titel = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				_text = message;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_knöpfe.Insert(0, new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_knöpfe.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
				return this;
			}

			public AlertDialog Create() => new AlertDialog(_titel, _text, _knöpfe);
		}
	}

	public class Notification : Java.Lang.Object
	{
		public Notification(string text)
		{
			Text = text;
		}

		/// <summary>What the notification shows, as one line.</summary>
		public string Text { get; }
	}

	public enum NotificationImportance
	{
		Default = 3,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
		}

		public string Id { get; }

		public string Name { get; }

		public string Description { get; set; }
	}

	/// <summary>Notifications are lines on the text screen.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		private readonly Dictionary<int, Notification> _aktive = new Dictionary<int, Notification>();
		private readonly Dictionary<string, NotificationChannel> _kanäle = new Dictionary<string, NotificationChannel>();

		public IReadOnlyDictionary<int, Notification> Aktive => _aktive;

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			_kanäle[channel.Id] = channel;
		}

		public void Notify(int id, Notification notification)
		{
			_aktive[id] = notification;
			HostSchnittstelle.Melden("Benachrichtigung: " + notification.Text);
		}

		public void Cancel(int id)
		{
			if (_aktive.Remove(id))
				HostSchnittstelle.Melden("Benachrichtigung entfernt");
		}
	}
}

namespace Android.Content
{
	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}
}

namespace Android.App
{
	/// <summary>A progress dialog: each change is shown as a line on the text screen.</summary>
	public class ProgressDialog : Java.Lang.Object
	{
		private string _titel;

		public ProgressDialog(Context context)
		{
		}

		public bool Indeterminate { get; set; }

		public int Progress { get; set; }

		public bool IsShowing { get; private set; }

		public void SetTitle(string title) => _titel = title;

		public void SetCancelable(bool flag)
		{
		}

		public void Show()
		{
			IsShowing = true;
			HostSchnittstelle.Melden("Fortschritt: " + _titel + (Indeterminate ? string.Empty : $" {Progress}%"));
		}

		public void Dismiss()
		{
			if (IsShowing)
				HostSchnittstelle.Melden("Fortschritt beendet: " + _titel);
			IsShowing = false;
		}
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
			HostSchnittstelle.BerechtigungenErteilt ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		/// <summary>The user allows all: the permissions are granted and the result goes to the activity.</summary>
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
		{
			HostSchnittstelle.Melden("Berechtigungen erteilt: " + string.Join(", ", permissions));
			HostSchnittstelle.BerechtigungenErteilt = true;
			var ergebnisse = permissions.Select(p => Android.Content.PM.Permission.Granted).ToArray();
			Action ergebnis = () => activity.OnRequestPermissionsResult(requestCode, permissions, ergebnisse);
			if (Looper.MainLooper != null)
				new Handler(Looper.MainLooper).Post(ergebnis);
			else
				ergebnis();
		}
	}
}
