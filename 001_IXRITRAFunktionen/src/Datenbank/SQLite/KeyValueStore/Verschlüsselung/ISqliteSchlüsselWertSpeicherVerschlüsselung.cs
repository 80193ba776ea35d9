/*
 * A pair of string-to-string transforms that encrypt values for the SQLite key-value store and
 * decrypt them again.
 */
namespace IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.Verschlüsselung
{
    public interface ISqliteSchlüsselWertSpeicherVerschlüsselung
    {
        string Encrypt(string value);
        string Decrypt(string value);
    }
}
