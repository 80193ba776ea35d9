/*
 * Builds the configuration that puts a receiver into rover mode with every constellation switched
 * on. CreateGNSSConfig fills a GNSSSettings value with all six systems active and their bands
 * enabled. It takes the two masks as given and assigns the result to the GNSSSettings property of
 * a new Config_Base. The structs carry System.Text.Json attributes that set their JSON names.
 * Equals on GNSSSettings compares only the configuration fields, so a value that also carries
 * status flags can still be matched against the settings built here.
 */
using System;
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Config
{
	/// <summary>
	/// Konfiguration zur Verwendung von GNSS Systemen für die GeneralLaser GRLM6U und GRLM3D
	/// </summary>
	internal static class GNSS_Configuration
	{
		/// <summary>
		/// Struktur zum  Erstellen von config-Datei als Json-Format, damit GeneralLaser erfasst werden kann.
		/// </summary>
		internal struct GNSSSettings
		{
			/// <summary>
			/// Supported, Success and the error code are left out of the written JSON while they
			/// hold their defaults (false or 0), and Equals ignores them.
			/// </summary>
			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			public bool Supported { get; set; }

			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			public bool Success { get; set; }

			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			[JsonPropertyName ("error-code")]
			public int Errorcode { get; set; }

			/// <summary>
			/// Compared in Equals with string ==, which is ordinal and case-sensitive, so "rover"
			/// does not match "Rover".
			/// </summary>
			public string ReceiverMode { get; set; }

			/// <summary>
			/// Each constellation is nullable: in Equals two nulls count as equal, and one null
			/// never equals a value. Otherwise the SatelliteSystem values are compared field by
			/// field through the default struct equality, including every band flag.
			/// </summary>
			[JsonPropertyName ("GPS")]
			public SatelliteSystem? GPS { get; set; } 
			[JsonPropertyName ("GLONASS")]
			public SatelliteSystem? GLONASS { get; set; } 
			[JsonPropertyName ("Galileo")]
			public SatelliteSystem? Galileo { get; set; } 
			[JsonPropertyName ("BeiDou")]
			public SatelliteSystem? BeiDou { get; set; } 
			[JsonPropertyName ("IRNSS")]
			public SatelliteSystem? IRNSS { get; set; } 
			[JsonPropertyName ("QZSS")]
			public SatelliteSystem? QZSS { get; set; } 
			/// <summary>
			/// Compared in Equals with exact double equality, so 15.0 and 15.0000001 are different
			/// settings.
			/// </summary>
			public double ElevationMask { get; set; }

			[JsonPropertyName ("minCN0_mask")]
			public double MinCN0Mask { get; set; }

			public override bool Equals(object obj)
			{
				if(obj is GNSSSettings value)
				{
					if(ReceiverMode == value.ReceiverMode
						&& GPS.Equals(value.GPS)
						&& GLONASS.Equals(value.GLONASS)
						&& Galileo.Equals(value.Galileo)
						&& BeiDou.Equals(value.BeiDou)
						&& IRNSS.Equals(value.IRNSS)
						&& QZSS.Equals(value.QZSS)
						&& ElevationMask == value.ElevationMask 
						&& MinCN0Mask == value.MinCN0Mask)
						return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Band flags are nullable, so a band that is not named stays null and is distinct from an
		/// explicit false.
		/// </summary>
		internal struct SatelliteSystem
		{
			public bool Active { get; set; }

			[JsonPropertyName ("L1")]
			public bool? L1 { get; set; }
			[JsonPropertyName ("L2")]
			public bool? L2 { get; set; }
			[JsonPropertyName ("L5")]
			public bool? L5 { get; set; }
			[JsonPropertyName ("R1")]
			public bool? R1 { get; set; }
			[JsonPropertyName ("R2")]
			public bool? R2 { get; set; }
			[JsonPropertyName ("R3")]
			public bool? R3 { get; set; }
			[JsonPropertyName ("E1")]
			public bool? E1 { get; set; }
			[JsonPropertyName ("E5a")]
			public bool? E5a { get; set; }
			[JsonPropertyName ("E5b")]
			public bool? E5b { get; set; }
			[JsonPropertyName ("E6c")]
			public bool? E6c { get; set; }
			[JsonPropertyName ("B1")]
			public bool? B1 { get; set; }
			[JsonPropertyName ("B2")]
			public bool? B2 { get; set; }
			[JsonPropertyName ("B3")]
			public bool? B3 { get; set; }
		}


		/// <summary>
		/// Erstellt und konfiguriert die GNSS-Einstellungen für einen Rover.
		/// </summary>
		/// <param name="elevationMask">Hier geben Sie die minimalen Höhewinkel an,</param>
		/// <param name="minCN0Mask">Hier geben Sie das minimalen CN0-Signal an.</param>
		/// <returns></returns>
		public static Config_Base CreateGNSSConfig(double elevationMask, double minCN0Mask)
		{
			//Config für das GeneralLaser sind nur in Großschreibung gültig, daher wird Config_Base verwendet, die keine Umwandlungen vornimmt.
			Config_Base config = new Config_Base();
			GNSSSettings gNSSSettings = new GNSSSettings();

			gNSSSettings.ReceiverMode = "Rover";
			gNSSSettings.GPS = new SatelliteSystem() { Active = true, L1 = true, L2 = true, L5 = true };
			gNSSSettings.GLONASS = new SatelliteSystem() { Active = true, R1 = true, R2 = true, R3 = true };
			gNSSSettings.Galileo = new SatelliteSystem() { Active = true, E1 = true, E5a = true, E5b = true, E6c = true };
			gNSSSettings.BeiDou = new SatelliteSystem() { Active = true, B1 = true, B2 = true, B3 = true };
			// IRNSS gets only Active; all its band flags stay null.
			gNSSSettings.IRNSS = new SatelliteSystem() { Active = true };
			// QZSS reuses the L1, L2 and L5 flags, the same names as GPS.
			gNSSSettings.QZSS = new SatelliteSystem() { Active = true, L1 = true, L2 = true, L5 = true };
			// Both masks are taken unchanged, with no range check.
			gNSSSettings.ElevationMask = elevationMask;
			gNSSSettings.MinCN0Mask = minCN0Mask;

			config.GNSSSettings = gNSSSettings;

			return config;

		}
	}
}
