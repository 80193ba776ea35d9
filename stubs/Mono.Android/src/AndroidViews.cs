// Stand-in for Android.Views, Android.Widget, Android.Webkit, Android.Text and AndroidX.Core.App of
// Mono.Android: the window keeps its colours, toasts and notifications are shown on the text screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
	}

	public class Window : Java.Lang.Object
	{
		public Android.Graphics.Color StatusBarColor { get; private set; }

		public Android.Graphics.Color NavigationBarColor { get; private set; }

		public Android.Graphics.Drawables.Drawable Background { get; private set; }

		public WindowManagerFlags Flags { get; private set; }

		public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;

		public void SetNavigationBarColor(Android.Graphics.Color color) => NavigationBarColor = color;

		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) => Background = drawable;

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
	}
}

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public class Toast : Java.Lang.Object
	{
		private readonly string _text;

		private Toast(string text)
		{
			_text = text;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		public void Show() => Android.Runtime.HostSchnittstelle.Melden("Toast: " + _text);
	}

	/// <summary>A notification layout: the texts and progress set on its views, by view id.</summary>
	public class RemoteViews : Java.Lang.Object
	{
		private readonly SortedDictionary<int, string> _werte = new SortedDictionary<int, string>();

		public RemoteViews(string packageName, int layoutId)
		{
		}

		public void SetTextViewText(int viewId, string text) => _werte[viewId] = text;

		public void SetProgressBar(int viewId, int max, int progress, bool indeterminate) => _werte[viewId] = $"[{progress}/{max}]";

		public override string ToString() => string.Join(" ", _werte.Values.Where(w => !string.IsNullOrEmpty(w)));
	}
}

namespace Android.Webkit
{
	public class MimeTypeMap : Java.Lang.Object
	{
		private static readonly Dictionary<string, string> _typen = new Dictionary<string, string>
		{
			{ "csv", "text/comma-separated-values" },
			{ "txt", "text/plain" },
			{ "xml", "text/xml" },
			{ "zip", "application/zip" },
			{ "jpg", "image/jpeg" },
			{ "png", "image/png" },
			{ "pdf", "application/pdf" },
		};

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		/// <summary>Android's map knows common types only; the app's own extensions give null.</summary>
		public string GetMimeTypeFromExtension(string extension) => _typen.TryGetValue(extension, out string typ) ? typ : null;
	}

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	/// <summary>No JavaScript engine on the host: every script yields null.</summary>
	public class WebView : Java.Lang.Object
	{
		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
			resultCallback?.OnReceiveValue(null);
		}
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 1,
		ClassNumber = 2,
		NumberFlagDecimal = 0x2000,
	}
}

namespace AndroidX.Core.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public const int VisibilityPublic = 1;
		public const int PriorityHigh = 1;

		public abstract class Style : Java.Lang.Object
		{
		}

		public class DecoratedCustomViewStyle : Style
		{
		}

		public class Builder : Java.Lang.Object
		{
			private string _titel;
			private string _text;
			private Android.Widget.RemoteViews _inhalt;

			public Builder(Context context, string channelId)
			{
				ChannelId = channelId;
			}

			public string ChannelId { get; }

			public Builder SetSmallIcon(int icon) => this;

			public Builder SetVisibility(int visibility) => this;

			public Builder SetPriority(int priority) => this;

			public Builder SetAutoCancel(bool autoCancel) => this;

			public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;

			public Builder SetStyle(Style style) => this;

			public Builder SetCustomContentView(Android.Widget.RemoteViews contentView)
			{
				_inhalt = contentView;
				return this;
			}

			public Builder SetCustomHeadsUpContentView(Android.Widget.RemoteViews contentView) => this;

			public Builder SetCustomBigContentView(Android.Widget.RemoteViews contentView) => this;

			public Builder SetContentTitle(string title)
			{
				_titel = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				_text = text;
				return this;
			}

			public Notification Build() => new Notification(string.Join(" ", new[] { _titel, _text, _inhalt?.ToString() }.Where(t => !string.IsNullOrEmpty(t))));
		}
	}
}
