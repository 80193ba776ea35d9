using System;
using System.Net.Sockets;
using Plugin.BLE.Abstractions.Exceptions;

namespace NorbeTia
{
    /// <summary>
    /// Kapselt Erweiterungen zur Klasse Exception
    /// </summary>
    public static class ExtensionException
    {
        /// <summary>
        /// Prüft ob eine Exception von einem Socket kommt
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool istStandardSocketFehler(this Exception ex)
        {
            // A SocketException counts only with exactly this message; any other SocketException
            // returns false here and never reaches the checks below.
            if (ex is SocketException SocketFehler)
            {
                // No such host is known
                return SocketFehler.Message == "No such host is known";
            }

            if (ex is CharacteristicReadException) return true;

            // These are exact, case-sensitive text matches, so a differently worded or translated
            // message is not recognized.
            if (ex.Message == "Socket closed")  return true;
            if (ex.Message == "Broken pipe") return true;

            return false;
        }
    }
}
