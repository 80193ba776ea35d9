using System;
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Config
{
	/// <summary>
	/// Konfiguration um die Streaming Geschwindigkeit anzupassen, in der Positionen und Satelliten Infos gestreamt werden.
	/// </summary>
	internal static class StreamingFrequency_config
	{
		/// <summary>
		/// Struktur zum  Erstellen von config-Datei als Json-Format
		/// </summary>
		internal struct StreamingFrequency_Json
		{
			/// <summary>
			/// Left out of the JSON while false or 0, so only the rate settings are sent.
			/// </summary>
			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			public bool Supported { get; set; }

			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			public bool Success { get; set; }

			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			[JsonPropertyName ("error-code")]
			public int Errorcode { get; set; }

			public string Protocol { get; set; }

			public bool Active { get; set; }

			/// <summary>
			/// Hier muss 1, 2 oder 5Hz angegeben werden.
			/// </summary>
			public int Position_update_rate { get; set; }

			/// <summary>
			/// Hier muss 0.1, 0.2, 0.5 oder 1Hz angegeben werden.
			/// </summary>
			public decimal Satellite_info_update_rate { get; set; }

			/// <summary>
			/// The status fields Supported, Success and Errorcode are not part of equality.
			/// </summary>
			public override bool Equals(object obj)
			{
				if(obj is StreamingFrequency_Json value)
				{
					if(value.Protocol == Protocol
						&& value.Active == Active
						&& value.Position_update_rate == Position_update_rate
						&& value.Satellite_info_update_rate == Satellite_info_update_rate)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Erstellung und Konfiguration der Streaming Geschwindigkeit, in der Positionen und Satelliten Infos gestreamt werden.
		/// </summary>
		/// <param name="pos_updaterate">Position Update in Hz. Zugelassene Werte: 1, 2 oder 5Hz</param>
		/// <param name="sat_updaterate">Satelliten-Information Update in Hz. Zugelassene Werte: &lt;=1</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		internal static Config_Base CreateStreamingFreqConfig(int pos_updaterate, decimal sat_updaterate)
		{
			// Anlegen des Config Shell
			Config_Base config = new Config_Base();

			// Negative values are rejected first, so the later checks only see values of zero or
			// more.
			if(pos_updaterate < 0 || sat_updaterate < 0)
			{
				throw new ArgumentException("Die Argumente müssen positiv sein.");
			}
			// Only 1, 2 or 5 Hz are accepted; 3 or 10 throw.
			if(pos_updaterate != 1 && pos_updaterate != 2 && pos_updaterate != 5)
			{
				throw new ArgumentException("Die position_update_rate darf nur die Werte 1, 2 und 5 annehmen.");
			}
			// Anything from 0 to 1 passes, including 0 and values such as 0.3 that are not in the
			// documented list.
			if(sat_updaterate > 1)
			{
				throw new ArgumentException("Die satellite_info_update_rate muss kleiner gleich 1 sein.");
			}

			StreamingFrequency_Json streamingFrequency_JSON = new StreamingFrequency_Json();
			// Streaming is always set up for BLE and switched on.
			streamingFrequency_JSON.Protocol = "BLE";
			streamingFrequency_JSON.Active = true;
			streamingFrequency_JSON.Position_update_rate = pos_updaterate;
			streamingFrequency_JSON.Satellite_info_update_rate = sat_updaterate;

			config.StreamingFrequency = streamingFrequency_JSON;

			return config;
		}
	}
}
