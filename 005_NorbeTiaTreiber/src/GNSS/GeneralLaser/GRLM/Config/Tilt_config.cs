/*
 * Builds a tilt-compensation configuration and wraps it in a Config_Base under TiltComp. The pole
 * height is written through PHeightDecimalConverter under the JSON name "pheight". Equals compares
 * Enabled, Apos, Offset, Angle and PHeight but ignores the status fields, which are omitted from
 * the JSON while they hold their defaults.
 */
using System;
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Config
{
	public static class Tilt_config
	{
		internal struct TiltCompensation_Json
		{
			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			public bool Supported { get; set; }

			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			public bool Success { get; set; }

			[JsonIgnore (Condition = JsonIgnoreCondition.WhenWritingDefault)]
			[JsonPropertyName ("error-code")]
			public int Errorcode { get; set; }
			public bool Enabled { get; set; }
			public int Apos { get; set; }
			public XYZ? Offset { get; set; }
			public XYZ? Angle { get; set; }
			[JsonPropertyName ("pheight")]
			[JsonConverter (typeof (PHeightDecimalConverter))]
			public decimal PHeight { get; set; }

			public override bool Equals (object obj)
			{
				if(obj is TiltCompensation_Json value)
				{
					if(value.Enabled == Enabled
						&& value.Apos == Apos
						&& Offset.Equals(value.Offset)
						&& Angle.Equals(value.Angle)
						&& value.PHeight == PHeight)
						return true;
				}
				return false;
			}

			internal struct XYZ
			{
				public double x { get; set; }
				public double y { get; set; }
				public double z { get; set; }
			}
		}
		internal static Config_Base CreateTiltConfig(bool tilt, double poleheight)
		{
			//Config für das GeneralLaser sind nur in Großschreibung gültig, daher wird Config_Base verwendet, die keine Umwandlungen vornimmt.
			Config_Base config = new Config_Base ();
			TiltCompensation_Json tiltSetting = new TiltCompensation_Json ();
			tiltSetting.Enabled = tilt; //true is tilt_on, false is tilt_off
			// Apos is fixed at 1; Offset and Angle are never assigned here and stay null.
			tiltSetting.Apos = 1;
			// Rounds to three decimals with decimal's default midpoint rounding to even, so
			// 1.80049 becomes 1.800 and 1.8005 also becomes 1.800. The cast throws
			// OverflowException for NaN, infinity or values outside the decimal range.
			tiltSetting.PHeight = Math.Round ((decimal)poleheight, 3);
			config.TiltComp = tiltSetting;

			return config;
		}
	}
}
