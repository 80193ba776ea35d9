using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Config
{
	/// <summary>
	/// Hülle einer Konfigurationsnachricht an den GRLM. Die Namen werden ohne Umwandlung
	/// geschrieben; nicht gesetzte Teile bleiben aus der Nachricht.
	/// </summary>
	internal class Config_Base
	{
		[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingNull)]
		public Tilt_config.TiltCompensation_Json? TiltComp { get; set; }

		[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingNull)]
		public StreamingFrequency_config.StreamingFrequency_Json? StreamingFrequency { get; set; }

		[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingNull)]
		public GNSS_Configuration.GNSSSettings? GNSSSettings { get; set; }
	}
}
