/*
 * Contracts for a read-only string key and parameterless hooks named for before serializing and
 * after deserializing JSON.
 */
namespace JallaTia.Data.Datenhaltung.JsonDB
{
    public interface iGTGPrimärschlüssel
    {
        public string Primärschlüssel { get; }
    }

    public interface Before_Json_SerializeObject
    {
        void Before_SerializeObject();
    }

    public interface After_Json_DeserializeObject
    {
        void After_DeserializeObject();
    }

}
