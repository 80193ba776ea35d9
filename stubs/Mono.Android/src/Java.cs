// Stand-in for the Java.* part of Mono.Android (Xamarin.Android): only the members NorbeTiaLT calls.
using System;

namespace Java.Lang
{
	/// <summary>Base class of every Java-backed object; here a plain disposable object.</summary>
	public class Object : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

namespace Java.IO
{
	public interface ISerializable
	{
	}

	/// <summary>A file system path, as java.io.File.</summary>
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }

		public string Path => AbsolutePath;

		public override string ToString() => AbsolutePath;
	}
}

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		private readonly Guid _wert;

		private UUID(Guid wert)
		{
			_wert = wert;
		}

		public static UUID FromString(string name) => new UUID(Guid.Parse(name));

		public override string ToString() => _wert.ToString();
	}

	public sealed class Locale : Java.Lang.Object, Java.IO.ISerializable
	{
		public static Locale Default => new Locale { Name = System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_') };

		public string Name { get; private set; }

		public override string ToString() => Name;
	}
}
