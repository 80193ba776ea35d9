using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Config
{
	/// <summary>
	/// JsonConverter zum Anpassen der Datenausgabe auf Token bzw. Konvertierung des TiltCompensation.PHeights in das Json-Format (Punkt als Dezimaltrennzeichen.)
	/// </summary>
	public class PHeightDecimalConverter : JsonConverter<decimal>
	{
		/// <summary>
		/// Entsprechend der Token erfolgt die Deserialisierung.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="typeToConvert"></param>
		/// <param name="options"></param>
		/// <returns></returns>
		public override decimal Read (ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			// Accepts the height as a JSON number or as a string.
			if(reader.TokenType == JsonTokenType.Number)
				return reader.GetDecimal ();
			if(reader.TokenType == JsonTokenType.String)
			{
				string s = reader.GetString ();
				// "gl-pole" in any letter case maps to a fixed height of 0.12.
				if(string.Equals (s, "gl-pole", StringComparison.OrdinalIgnoreCase))
					return 0.12m;
				// A numeric string is parsed with invariant culture, so "1.5" reads as 1.5
				// whatever the local settings are.
				if(decimal.TryParse (s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal poleHeight))
					return poleHeight;
			}

			// Any other token, or text that cannot be parsed, yields 0 and does not throw.
			return 0.0m;
		}

		/// <summary>
		/// Entsprechend der Token erfolgt die Serialisierung.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		/// <param name="options"></param>
		public override void Write (Utf8JsonWriter writer, decimal value, JsonSerializerOptions options)
		{
			writer.WriteNumberValue (value);
		}
	}
}
