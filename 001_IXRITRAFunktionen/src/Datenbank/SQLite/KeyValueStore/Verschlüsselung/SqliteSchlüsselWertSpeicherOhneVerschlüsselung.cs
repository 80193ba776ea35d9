/*
 * Fulfils the key-value store's encryption interface without changing any data: both methods
 * return their input, so stored text equals plain text. Values written through the AES variant
 * come back here still as Base64 ciphertext.
 */
using System.Security.Cryptography;

namespace IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.Verschlüsselung
{
    /// <summary>
    /// Implementiert einen Schlüssel-Wert-Speicher ohne Verschlüsselung.
    /// Encrypt() und Decrypt() geben den angegebenen Wert unverändert zurück.
    /// </summary>
    internal class SqliteSchlüsselWertSpeicherOhneVerschlüsselung : ISqliteSchlüsselWertSpeicherVerschlüsselung
    {
        /// <summary>
        /// Implementiert Decrypt() der ISqliteSchlüsselWertSpeicherVerschlüsselung. Gibt den angegebenen Wert zurück.
        /// </summary>
        /// <param name="value">Verschlüsselter Wert.</param>
        /// <returns>Entschlüsselter Wert.</returns>
        public string Decrypt(string value)
        {
            return value;
        }


        /// <summary>
        /// Implementiert Encrypt() der ISqliteSchlüsselWertSpeicherVerschlüsselung. Gibt den angegebenen Wert zurück.
        /// </summary>
        /// <param name="value">Zu verschlüsselnder Wert</param>
        /// <returns>Verschlüsselter Wert</returns>
        public string Encrypt(string value)
        {
            return value;
        }
    }
}
