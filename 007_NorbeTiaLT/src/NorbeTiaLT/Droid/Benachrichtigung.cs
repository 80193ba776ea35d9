/*
 * Shows the GNSS antenna's battery level as a heads-up Android notification. Its custom layout
 * holds the antenna name, a progress bar and a percentage text. All state is static, and Init must
 * run first, after MainActivity.Instanz exists. Init creates the channel, the RemoteViews and the
 * builder, and it hooks ShowBatteryNotification into the app so the app can push new levels. Each
 * update rewrites the same RemoteViews, rebuilds the notification and posts it under one fixed id,
 * so it replaces the previous one instead of adding another.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Android.Widget;

using System;

namespace NorbeTiaLT.Droid
{
	public class Benachrichtigung
	{
		private static NotificationCompat.Builder _notificationBuilder;
		private static RemoteViews _batterieView;
		private static Notification _notification;
		private static NotificationManager _notificationManager;

		// constant
		private const int NotificationId = 1;
		/// <summary>
		/// The same string serves as both the channel id and the channel name users see.
		/// </summary>
		private const string _channelID = "Batteriestatus";
		private const string _NotificationTitle = "NorbeTiaLT";
		private static NorbeTia.Treiber.GNSS.BasisGNSS _antenne { get { return NorbeTiaLT.App.Instance.GNSSAntenne; } }

		public static void Init ()
		{
			_notificationManager = (NotificationManager)MainActivity.Instanz.GetSystemService (Android.Content.Context.NotificationService);
			_instanz = new Benachrichtigung ();
			CreateBatterieNotificationChannel ();
			_batterieView = new RemoteViews (MainActivity.Instanz.PackageName, Resource.Layout.BatterieStatus);
			// The text shows "0" until the first battery level arrives.
			_batterieView.SetTextViewText (Resource.Id.tvBatterieStatus, "0");
			_notificationBuilder = new NotificationCompat.Builder (MainActivity.Instanz, _channelID)
				.SetSmallIcon (Resource.Drawable.InfoAdd)
				.SetVisibility (NotificationCompat.VisibilityPublic)
				.SetPriority (NotificationCompat.PriorityHigh)
				.SetAutoCancel (true)
				.SetOnlyAlertOnce (true)
				.SetStyle (new NotificationCompat.DecoratedCustomViewStyle ())
				.SetCustomContentView (_batterieView)
				.SetCustomHeadsUpContentView (_batterieView)
				.SetCustomBigContentView (_batterieView);

			// Die Antenne kann von außerhalb der App aktualisiert werden
			if (NorbeTiaLT.App.Instance != null)
			{
				// If App.Instance is still null, no callback is connected, and the notification
				// changes only through direct calls to ShowBatteryNotification.
				NorbeTiaLT.App.Instance.OnBatterieNotification = ShowBatteryNotification;
			}
		}

		/// <summary>
		/// notification channel for Android 8 and above
		/// </summary>
		private static void CreateBatterieNotificationChannel ()
		{
			// On Android 8 and later, this channel's Default importance decides how the
			// notification is presented, rather than the builder's PriorityHigh.
			var channel = new NotificationChannel (_channelID, _channelID, NotificationImportance.Default);
			_notificationManager.CreateNotificationChannel (channel);
		}

		private static int _lastBatterieStatus;

		public static void ShowBatteryNotification (int batterieStatus)
		{
			_lastBatterieStatus = batterieStatus;
			UpdateBatterieNotification (batterieStatus);
		}

		private static void UpdateBatterieNotification (int batterieStatus)
		{
			// A value of -1 is drawn as an empty bar (0). The text still uses the raw
			// batterieStatus, so it reads "-1%".
			int BatterieStatusTMP = batterieStatus;

			// nagativer Wert wird als ldfd oder Betiebserde angezeigt
			if (BatterieStatusTMP == -1)
			{
				BatterieStatusTMP = 0;
			}
			// These fields are all null before Init has run, and the update is then dropped
			// without notice.
			if (_batterieView == null)
			{
				return;
			}
			if (_notificationBuilder == null)
			{
				return;
			}
			if (_notificationManager == null)
			{
				return;
			}

			try
			{

				// Overwrites the raw value that ShowBatteryNotification stored, so -1 is kept here
				// as 0.
				_lastBatterieStatus = BatterieStatusTMP;

				//Antennenname einfügen, wenn angegeben
				_batterieView.SetTextViewText (Resource.Id.tvAntennenName, NorbeTiaLT.App.Instance.GNSSAntenne.Bezeichnung);
				// Balken	
				_batterieView.SetProgressBar (Resource.Id.pbBatterieStatus, 100, BatterieStatusTMP, false);
				// Text öber ballken
				_batterieView.SetTextViewText (Resource.Id.tvBatterieStatus, string.Format ("{0}%", batterieStatus));
				// The changed RemoteViews is applied again so the built notification carries the
				// new name, bar and text.
				_notificationBuilder = _notificationBuilder.SetCustomContentView (_batterieView);
				_notificationBuilder = _notificationBuilder.SetContentTitle ("");
				_notification = _notificationBuilder.Build ();
				_notificationManager.Notify (NotificationId, _notification);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// notification for battery status
		/// </summary>
		public static void RemoveBatteryNotification ()
		{
			// Requires Init to have run, because it uses _notificationManager without a null
			// check.
			_notificationManager.Cancel (NotificationId);
		}

		/// <summary>
		/// attribute to create the static instance of the class
		/// </summary>
		private static Benachrichtigung _instanz;
	}
}
