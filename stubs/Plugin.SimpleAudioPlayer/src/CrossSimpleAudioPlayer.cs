// Stands in for Plugin.SimpleAudioPlayer (CrossSimpleAudioPlayer.Current, Load(string), Play(); 006 AudioManager).
// Headless there is no loudspeaker: Load reads the named WAV file as Android reads an asset (from Assets/ beside
// the program, else from Assets/ in the data folder $NORBETIA_DATA, default ~/.local/share/NorbeTiaLT) and takes
// its length from the RIFF header; Play reports the sound with its length on the console.
using System;
using System.IO;
using System.Text;

namespace Plugin.SimpleAudioPlayer
{
	public interface ISimpleAudioPlayer
	{
		bool Load(string fileName);
		void Play();
	}

	public static class CrossSimpleAudioPlayer
	{
		public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayer();
	}

	internal class SimpleAudioPlayer : ISimpleAudioPlayer
	{
		private string name;
		private double dauer;

		public bool Load(string fileName)
		{
			name = null;
			string pfad = Finden(fileName);
			if (pfad == null)
				return false;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(pfad)))
			{
				if (reader.BaseStream.Length < 12 || Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
					return false;
				reader.ReadInt32();
				if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
					return false;
				int bytesProSekunde = 0;
				while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
				{
					string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
					int länge = reader.ReadInt32();
					if (chunk == "fmt " && länge >= 16)
					{
						reader.ReadBytes(8);
						bytesProSekunde = reader.ReadInt32();
						reader.ReadBytes(länge - 12);
					}
					else if (chunk == "data" && bytesProSekunde > 0)
					{
						dauer = (double)länge / bytesProSekunde;
						name = Path.GetFileName(pfad);
						return true;
					}
					else
						reader.BaseStream.Seek(länge + (länge & 1), SeekOrigin.Current);
				}
			}
			return false;
		}

		public void Play()
		{
			if (name != null)
				Console.WriteLine($"(Ton: {name}, {dauer:0.00} s)");
		}

		private static string Finden(string fileName)
		{
			string daten = Environment.GetEnvironmentVariable("NORBETIA_DATA");
			if (string.IsNullOrEmpty(daten))
				daten = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "NorbeTiaLT");
			foreach (string ordner in new[] { Path.Combine(AppContext.BaseDirectory, "Assets"), Path.Combine(daten, "Assets") })
			{
				string pfad = Path.Combine(ordner, fileName);
				if (File.Exists(pfad))
					return pfad;
			}
			return null;
		}
	}
}
