/*
 * Encrypts and decrypts strings with AES, using key material derived only from a password. The
 * constructor hashes the password once, and Encrypt and Decrypt reuse that key and IV on every
 * call. Ciphertext travels as Base64 text, which fits a text column.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.Verschlüsselung
{
    /// <summary>
    /// Implementiert einen AES-basierten Schlüssel-Wert-Speicher mit Verschlüsselung.
    /// </summary>
    internal class SqliteSchlüsselWertSpeicherVerschlüsselung : ISqliteSchlüsselWertSpeicherVerschlüsselung
    {

        private readonly byte[] _key;
        private readonly byte[] _iv;

        /// <summary>
        /// Konstruktor, um ein SecureStorage-Objekt mit einem Passwort zu erstellen.
        /// </summary>
        /// <param name="password">Das Passwort zur Verschlüsselung und Entschlüsselung.</param>
        public SqliteSchlüsselWertSpeicherVerschlüsselung(string password)
        {
            // SHA-256-Hash des Passworts als Schlüssel
            using (var sha256 = SHA256.Create())
            {
                // SHA-256 yields 32 bytes, so AES runs with a 256-bit key; a null password throws
                // ArgumentNullException from GetBytes.
                _key = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
            }

            // Initialisierungsvektor (IV) als fester Wert (16 Bytes für AES)
            _iv = new byte[16];
            // The IV is the first 16 bytes of the key and is fixed for a given password, so
            // encrypting the same text twice gives the same Base64 string.
            Array.Copy(_key, _iv, 16); // Einfaches IV, basierend auf dem Schlüssel
        }

        /// <summary>
        /// Verschlüsselt einen Klartext.
        /// </summary>
        /// <param name="plainText">Der zu verschlüsselnde Klartext.</param>
        /// <returns>Das Base64-codierte verschlüsselte Ergebnis.</returns>
        public string Encrypt(string plainText)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = _key;
                aesAlg.IV = _iv;

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                byte[] inputBytes = Encoding.UTF8.GetBytes(plainText);
                // Aes.Create defaults to CBC with PKCS7 padding, so the output grows to the next
                // full 16-byte block: 5 input bytes give 16 and 16 give 32, which is 24 and 44
                // Base64 characters.
                byte[] encryptedBytes = encryptor.TransformFinalBlock(inputBytes, 0, inputBytes.Length);

                return Convert.ToBase64String(encryptedBytes);
            }
        }

        /// <summary>
        /// Entschlüsselt einen verschlüsselten Text.
        /// </summary>
        /// <param name="encryptedText">Das Base64-codierte verschlüsselte Ergebnis.</param>
        /// <returns>Der entschlüsselte Klartext.</returns>
        public string Decrypt(string encryptedText)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = _key;
                aesAlg.IV = _iv;

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Input that is not Base64 throws FormatException here; ciphertext made with a
                // different password normally fails the padding check in TransformFinalBlock.
                byte[] cipherBytes = Convert.FromBase64String(encryptedText);
                byte[] decryptedBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);

                return Encoding.UTF8.GetString(decryptedBytes);
            }
        }
    }
}
