/*
 * Caches whether header graphics are used: the first get fills the cache from
 * Funktionen.HeaderGrafikVerwenden, a set replaces it, and null reads as false.
 */
namespace NorbeTiaLT.Klassen
{
    internal static class debugEinstellungen
    {
        public static bool? _UseHeaders = null;
        public static bool UseHeaders
        {
            get
            {
                if (_UseHeaders == null)
                {
                    _UseHeaders = Funktionen.HeaderGrafikVerwenden();
                }
                return _UseHeaders ?? false;
            }
            set
            {
                _UseHeaders = value;
            }
        }
    }
}
