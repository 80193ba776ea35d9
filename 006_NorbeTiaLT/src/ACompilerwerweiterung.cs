/*
 * Extension helpers for reading zip entries and streams into byte arrays, restoring German letters
 * in zip entry names, and reading dictionaries without exceptions. GetByteArrayAsync opens the
 * entry and hands the stream to ToArrayAsync.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace NorbeTiaLT
{
    public static class ACompilerwerweiterung
    {
        public static async Task<byte[]> GetByteArrayAsync(this ZipArchiveEntry entry)
        {
            // A null entry yields null instead of throwing.
            if (entry == null)
                return null;
            // The entry stream is disposed only after the awaited copy finishes.
            using var sr = entry.Open();
            return await sr.ToArrayAsync();
        }
        public static async Task<byte[]> ToArrayAsync(this Stream Datenstrom)
        {
            using (var ms = new MemoryStream())
            {
                // Copies from the stream's current position to its end.
                await Datenstrom.CopyToAsync(ms);
                return ms.ToArray();
            }
        }

        public static string GetDeutschenDateinamen(this ZipArchiveEntry ZipEintrag)
        {
            // Each listed character is replaced by an umlaut or ß. No replacement target is also a
            // source, so the order of the calls does not matter.
            string s = ZipEintrag.FullName;
            s = s.Replace("„", "ä");
            s = s.Replace("”", "ö");
            s = s.Replace("\u0081", "ü");
            s = s.Replace("Ž", "Ä");
            s = s.Replace("™", "Ö");
            s = s.Replace("š", "Ü");
            s = s.Replace("á", "ß");
            return s;
        }
        public static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            // A missing key returns default, such as null or 0, instead of throwing.
            if (dictionary.TryGetValue(key, out TValue value))
                return value;
            return default;
        }

        private static Dictionary<string, string> GetTrackErrorDict(string Funktion, string WeitereInformation = "")
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("Funktion", Funktion);
            d.Add("WeitereInformation", WeitereInformation);
            return d;
        }
    }
}
