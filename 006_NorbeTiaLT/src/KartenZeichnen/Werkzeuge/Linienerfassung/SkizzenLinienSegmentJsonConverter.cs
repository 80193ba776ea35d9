/*
 * Serializes a sketch segment with System.Text.Json as just its point IDs, e.g.
 * {"P1ID":12,"P2ID":15}. It reads that form back into a segment whose points are new Punkt objects
 * carrying only those IDs. SkizzenLinienSegment.AusDbLadenAsync later replaces such stubs with
 * full records looked up by ID.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung
{
    class SkizzenLinienSegmentJsonConverter : JsonConverter<SkizzenLinienSegment>
    {
        public override SkizzenLinienSegment Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            SkizzenLinienSegment erg = new SkizzenLinienSegment();

            // Reads up to this object's EndObject, so a segment inside a larger document leaves
            // the following tokens to the serializer.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                switch (reader.TokenType)
                {

                    // Only the names P1ID and P2ID are acted on, and other property names are
                    // ignored. For example, {"P1ID":12} sets P1.ID to 12 and leaves P2 null, so
                    // IstVollständig reports false.
                    case JsonTokenType.PropertyName:
                        {
                            if (reader.GetString() == "P1ID")
                            {
                                // Advances from the property name to its value. GetInt32 throws if
                                // that value is not a number that fits in an int.
                                reader.Read();
                                erg.P1 = new NorbeTia.Datenbank.Projekt.Punkt();
                                erg.P1.ID = reader.GetInt32();
                            }
                            else if (reader.GetString() == "P2ID")
                            {
                                reader.Read();
                                erg.P2 = new NorbeTia.Datenbank.Projekt.Punkt();
                                erg.P2.ID = reader.GetInt32();
                            }
                        }
                        break;
                }
            }
            return erg;
        }

        public override void Write(Utf8JsonWriter writer, SkizzenLinienSegment value, JsonSerializerOptions options)
        {
            // A segment without P2 (a one-point sketch) is written with P1ID only.
            if (value.P1 != null)
            {
                // When P1 is null, nothing at all is written for the segment.
                writer.WriteStartObject();
                writer.WriteNumber("P1ID", value.P1.ID);
                if (value.P2 != null)
                writer.WriteNumber("P2ID", value.P2.ID);

                writer.WriteEndObject();
            }
        }
    }
}
