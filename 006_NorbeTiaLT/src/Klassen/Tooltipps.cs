using Xamarin.Essentials;

namespace NorbeTiaLT.Klassen
{
    /// <summary>
    /// The read state of the app's hints, kept in the preferences; the settings page's
    /// "Hinweise zurücksetzen" clears it so every hint shows again.
    /// </summary>
    internal static class Tooltipps
    {
        private const string GelesenSchlüssel = "Tooltipps.Gelesen";

        public static void ClearGelesenStatus()
        {
            Preferences.Set(GelesenSchlüssel, null);
        }
    }
}
