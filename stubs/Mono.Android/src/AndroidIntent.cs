// Stand-in for Android.Content.Intent, ClipData, ContentResolver, Android.Net.Uri and Android.Database of
// Mono.Android. A file:// link reads the file on this machine; content:// links are opened through the
// same path part in the data folder's "content" folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		NewTask = 0x10000000,
		ClearTask = 0x8000,
		GrantReadUriPermission = 0x1,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string ExtraStream = "android.intent.extra.STREAM";

		private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public string Type { get; set; }

		public ClipData ClipData { get; set; }

		public ActivityFlags Flags { get; set; }

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent PutExtra(string name, string value) => Setzen(name, value);

		public Intent PutExtra(string name, int value) => Setzen(name, value);

		public Intent PutExtra(string name, byte[] value) => Setzen(name, value);

		public Intent PutExtra(string name, Java.IO.ISerializable value) => Setzen(name, value);

		public Intent PutStringArrayListExtra(string name, IList<string> value) => Setzen(name, value);

		private Intent Setzen(string name, object value)
		{
			_extras[name] = value;
			return this;
		}

		public bool HasExtra(string name) => _extras.ContainsKey(name);

		public string GetStringExtra(string name) => _extras.TryGetValue(name, out object wert) ? wert as string : null;

		public byte[] GetByteArrayExtra(string name) => _extras.TryGetValue(name, out object wert) ? wert as byte[] : null;

		public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out object wert) ? wert as Java.Lang.Object : null;

		public IList<string> GetStringArrayListExtra(string name) => _extras.TryGetValue(name, out object wert) ? wert as IList<string> : null;

		public override string ToString() => $"Intent {Action} {Data} {Type}";
	}

	public class ClipData : Java.Lang.Object
	{
		private readonly List<Item> _items = new List<Item>();

		public ClipData(Item item)
		{
			_items.Add(item);
		}

		public int ItemCount => _items.Count;

		public Item GetItemAt(int index) => _items[index];

		public class Item : Java.Lang.Object
		{
			public Item(Android.Net.Uri uri)
			{
				Uri = uri;
			}

			public Android.Net.Uri Uri { get; }
		}
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal static string Pfad(Android.Net.Uri uri)
		{
			if (uri.Scheme == "file")
				return uri.Path;
			if (uri.Scheme == "content")
				return Path.Combine(Android.Runtime.HostSchnittstelle.Unterordner("content"), uri.Authority, uri.Path.TrimStart('/'));
			throw new FileNotFoundException("Kein Inhalt zu " + uri);
		}

		public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(Pfad(uri));

		/// <summary>Answers the display name (the file name) of a link.</summary>
		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			return new Android.Database.Zeilen(new Dictionary<string, string>
			{
				{ Android.Provider.OpenableColumns.DisplayName, Path.GetFileName(uri.Path) },
			});
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		private readonly string _text;

		private Uri(string text)
		{
			_text = text;
			int doppelpunkt = text.IndexOf(':');
			Scheme = doppelpunkt > 0 ? text.Substring(0, doppelpunkt) : null;
			string rest = doppelpunkt > 0 ? text.Substring(doppelpunkt + 1) : text;
			int frage = rest.IndexOf('?');
			Query = frage >= 0 ? rest.Substring(frage + 1) : null;
			if (frage >= 0)
				rest = rest.Substring(0, frage);
			if (rest.StartsWith("//"))
			{
				rest = rest.Substring(2);
				int schrägstrich = rest.IndexOf('/');
				Authority = schrägstrich >= 0 ? rest.Substring(0, schrägstrich) : rest;
				rest = schrägstrich >= 0 ? rest.Substring(schrägstrich) : string.Empty;
			}
			Path = System.Uri.UnescapeDataString(rest);
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		/// <summary>A file:// link for a path on this machine.</summary>
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

		public string Scheme { get; }

		public string Authority { get; }

		public string Path { get; }

		public string Query { get; }

		public string GetQueryParameter(string key)
		{
			if (Query == null)
				return null;
			foreach (string teil in Query.Split('&'))
			{
				int gleich = teil.IndexOf('=');
				string name = gleich >= 0 ? teil.Substring(0, gleich) : teil;
				if (System.Uri.UnescapeDataString(name) == key)
					return gleich >= 0 ? System.Uri.UnescapeDataString(teil.Substring(gleich + 1).Replace('+', ' ')) : string.Empty;
			}
			return null;
		}

		public override string ToString() => _text;
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		bool MoveToFirst();

		int GetColumnIndex(string columnName);

		string GetString(int columnIndex);
	}

	/// <summary>A cursor over one row.</summary>
	internal sealed class Zeilen : Java.Lang.Object, ICursor
	{
		private readonly List<KeyValuePair<string, string>> _spalten;

		public Zeilen(Dictionary<string, string> zeile)
		{
			_spalten = zeile.ToList();
		}

		public bool MoveToFirst() => true;

		public int GetColumnIndex(string columnName) => _spalten.FindIndex(s => s.Key == columnName);

		public string GetString(int columnIndex) => _spalten[columnIndex].Value;
	}
}

namespace Android.Provider
{
	public static class OpenableColumns
	{
		public const string DisplayName = "_display_name";
	}
}
