// Stand-in for Xamarin.Essentials FilePicker, MediaPicker, Share, Browser, Vibration and TextToSpeech:
// what the device's pickers, share sheet, browser, vibrator and voice would do happens on the host's text
// screen: a picker asks for a file path, shared files, opened links, vibrations and speech are shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Runtime;

namespace Xamarin.Essentials
{
	public class FileBase
	{
		public FileBase(string fullPath)
		{
			FullPath = fullPath;
			FileName = Path.GetFileName(fullPath);
		}

		public string FullPath { get; }

		public string FileName { get; set; }

		public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
	}

	public class FileResult : FileBase
	{
		public FileResult(string fullPath) : base(fullPath)
		{
		}
	}

	public class ShareFile : FileBase
	{
		public ShareFile(string fullPath) : base(fullPath)
		{
		}
	}

	public class ShareFileRequest
	{
		public ShareFileRequest()
		{
		}

		public ShareFileRequest(string title, ShareFile file)
		{
			Title = title;
			File = file;
		}

		public string Title { get; set; }

		public ShareFile File { get; set; }
	}

	public static class Share
	{
		public static Task RequestAsync(ShareFileRequest request)
		{
			HostSchnittstelle.Melden($"Teilen: {request.Title}: {request.File?.FullPath}");
			return Task.CompletedTask;
		}
	}

	public class FilePickerFileType
	{
		private readonly IDictionary<DevicePlatform, IEnumerable<string>> _typen;

		public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
		{
			_typen = fileTypes;
		}

		public IEnumerable<string> Value => _typen.TryGetValue(DeviceInfo.Platform, out var typen) ? typen : Array.Empty<string>();
	}

	public class PickOptions
	{
		public string PickerTitle { get; set; }

		public FilePickerFileType FileTypes { get; set; }
	}

	internal static class Dateiauswahl
	{
		/// <summary>Asks on the text screen for the path of an existing file; null when none is given.</summary>
		internal static async Task<FileResult> ErfragenAsync(string titel)
		{
			string pfad = await HostSchnittstelle.Erfragen(titel + " (Dateipfad)");
			if (string.IsNullOrWhiteSpace(pfad) || !File.Exists(pfad.Trim()))
				return null;
			return new FileResult(Path.GetFullPath(pfad.Trim()));
		}
	}

	public static class FilePicker
	{
		public static Task<FileResult> PickAsync(PickOptions options = null)
		{
			string typen = options?.FileTypes == null ? string.Empty : " [" + string.Join(", ", options.FileTypes.Value) + "]";
			return Dateiauswahl.ErfragenAsync((options?.PickerTitle ?? "Datei auswählen") + typen);
		}
	}

	public static class MediaPicker
	{
		/// <summary>The camera's picture is a picture file the user names.</summary>
		public static Task<FileResult> CapturePhotoAsync() => Dateiauswahl.ErfragenAsync("Foto aufnehmen: Bilddatei");
	}

	public enum BrowserLaunchMode
	{
		SystemPreferred = 0,
		External = 1,
	}

	public static class Browser
	{
		public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

		public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
		{
			HostSchnittstelle.Melden("Browser öffnet: " + uri);
			return Task.CompletedTask;
		}
	}

	public static class Vibration
	{
		public static void Vibrate(double duration)
		{
			HostSchnittstelle.Melden($"Vibration: {duration} ms");
		}
	}

	public static class TextToSpeech
	{
		public static Task SpeakAsync(string text)
		{
			HostSchnittstelle.Melden("Sprachausgabe: " + text);
			return Task.CompletedTask;
		}
	}
}
