/*
 * Converts values to and from the string form stored in a SQLite key-value store; reading takes
 * the target type at runtime and may yield null.
 */
using System;

namespace IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.Serializer
{
    public interface ISqliteKeyValueStoreSerializer
    {
        object? Deserialize(string value, Type type);
        string Serialize<T>(T value);
    }
}
