using System.Text;
using System.Text.Json;

namespace JallaTia.Data.Datenhaltung.JsonDB
{
	/// <summary>
	/// Stores the order data as JSON (UTF-8 bytes or text). Types with the hook interfaces get
	/// Before_SerializeObject before writing and After_DeserializeObject after reading.
	/// </summary>
	public static class JsonDatenSpeicherung
	{
		/// <summary>
		/// Reads an object from JSON bytes; empty data gives default.
		/// </summary>
		public static T FromByte<T>(ref byte[] Daten)
		{
			if (Daten == null || Daten.Length == 0)
				return default;

			T obj = JsonSerializer.Deserialize<T>(Daten);
			if (obj is After_Json_DeserializeObject a)
				a.After_DeserializeObject();
			return obj;
		}

		public static byte[] AsByte(object obj)
		{
			return Encoding.UTF8.GetBytes(AsJson(obj));
		}

		public static string AsJson(object obj)
		{
			if (obj is Before_Json_SerializeObject b)
				b.Before_SerializeObject();
			return JsonSerializer.Serialize(obj, obj.GetType());
		}
	}
}
