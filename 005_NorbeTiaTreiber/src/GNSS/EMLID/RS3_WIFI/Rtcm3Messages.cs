/*
 * Maps each numbered message key in the JSON to its own typed property.
 */
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI
{
    public class Rtcm3Messages
    {
        /// <summary>
        /// C# names cannot start with a digit, so each property name starts with an underscore.
        /// JsonPropertyName binds it to the bare numeric key; without the attribute, the serializer
        /// would look for "_1004" instead.
        /// </summary>
        [JsonPropertyName("1004")]
        public _1004 _1004 { get; set; }
        [JsonPropertyName("1006")]
        public _1006 _1006 { get; set; }
        [JsonPropertyName("1008")]
        public _1008 _1008 { get; set; }
        [JsonPropertyName("1012")]
        public _1012 _1012 { get; set; }
        [JsonPropertyName("1033")]
        public _1033 _1033 { get; set; }
        [JsonPropertyName("1074")]
        public _1074 _1074 { get; set; }
        [JsonPropertyName("1084")]
        public _1084 _1084 { get; set; }
        [JsonPropertyName("1094")]
        public _1094 _1094 { get; set; }
        [JsonPropertyName("1124")]
        public _1124 _1124 { get; set; }
        [JsonPropertyName("1230")]
        public _1230 _1230 { get; set; }
    }
}
