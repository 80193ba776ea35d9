/*
 * Connects System.Text.Json to the key-value store's serializer interface. With the parameterless
 * constructor, _options stays null, so the library's default settings apply.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.Serializer
{
    public class SystemTextJsonSerializer : ISqliteKeyValueStoreSerializer
    {
        private JsonSerializerOptions _options;


        public SystemTextJsonSerializer()
        {

        }


        public SystemTextJsonSerializer(JsonSerializerOptions options)
        {
            _options = options;
        }

        public object Deserialize(string value, Type type)
        {
            return JsonSerializer.Deserialize(value, type, _options);
        }

        /// <summary>
        /// Uses the generic overload, so properties are written according to the declared type T
        /// rather than the runtime type.
        /// </summary>
        public string Serialize<T>(T value)
        {
            return JsonSerializer.Serialize(value, _options);
        }
    }
}
