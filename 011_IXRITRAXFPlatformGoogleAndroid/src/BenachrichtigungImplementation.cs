using Android.App;
using Android.Content;
using AndroidX.Core.App;
using IXRITRA.XF.Funktionen.Interfaces;
using IXRITRA.XF.Klassen.Lockscreen_Benachrichtigung;
using Xamarin.Forms;

[assembly: Dependency(typeof(IXRITRA.XF.Platform.GoogleAndroid.BenachrichtigungImplementation))]
[assembly: Dependency(typeof(IXRITRA.XF.Platform.GoogleAndroid.LockscreenBenachrichtigungImplementation))]

namespace IXRITRA.XF.Platform.GoogleAndroid
{
	/// <summary>
	/// Android notifications: channels by name, each notification with its own id.
	/// </summary>
	public class BenachrichtigungImplementation : IBenachrichtigung
	{
		private static int _nächsteId = 1000;

		internal static NotificationManager Manager => (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);

		public void KanalErstellen(string Name, string Beschreibung)
		{
			var kanal = new NotificationChannel(Name, Name, NotificationImportance.Default) { Description = Beschreibung };
			Manager.CreateNotificationChannel(kanal);
		}

		public void BenachrichtigungSenden(int Icon, string Kanal, string Titel, string Text)
		{
			var benachrichtigung = new NotificationCompat.Builder(Android.App.Application.Context, Kanal)
				.SetSmallIcon(Icon)
				.SetContentTitle(Titel)
				.SetContentText(Text)
				.SetAutoCancel(true)
				.Build();
			Manager.Notify(_nächsteId++, benachrichtigung);
		}
	}

	/// <summary>
	/// A notification that is shown in full on the lock screen.
	/// </summary>
	public class LockscreenBenachrichtigungImplementation : ILockscreenBenachrichtigung
	{
		private const string Kanal = "Sperrbildschirm";
		private const int Id = 2000;

		public void ZeigeBenachrichtigung(string Title, string content)
		{
			var manager = BenachrichtigungImplementation.Manager;
			manager.CreateNotificationChannel(new NotificationChannel(Kanal, Kanal, NotificationImportance.Default));
			var benachrichtigung = new NotificationCompat.Builder(Android.App.Application.Context, Kanal)
				.SetVisibility(NotificationCompat.VisibilityPublic)
				.SetPriority(NotificationCompat.PriorityHigh)
				.SetContentTitle(Title)
				.SetContentText(content)
				.Build();
			manager.Notify(Id, benachrichtigung);
		}
	}
}
