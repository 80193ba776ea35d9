/*
 * Allowed serial-number key lengths; each member's numeric value is its length, from 16 to 32 in
 * steps of 4.
 */
using System.Text.Json.Serialization;

namespace IXRITRA.Funktionen.WebApi.Lizenz.Klassen
{
    public enum SNKeyLength
    {
        SN16 = 16,
        SN20 = 20,
        SN24 = 24,
        SN28 = 28,
        SN32 = 32
    }
}
