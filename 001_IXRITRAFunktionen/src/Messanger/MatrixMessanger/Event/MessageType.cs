/*
 * Matrix message kinds. Serializers that honor EnumMember write and read them as the strings
 * m.text, m.image and m.file.
 */
using System.Runtime.Serialization;

namespace IXRITRA.Funktionen.Messanger.MatrixMessanger.Event
{
    public enum MessageType
    {
        [EnumMember(Value = "m.text")]
        Text,
        [EnumMember(Value = "m.image")]
        Image,
        [EnumMember(Value = "m.file")]
        File
    }
}
