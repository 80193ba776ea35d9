/*
 * Returns a password of the length passed in Länge.
 */
namespace IXRITRA.Funktionen.Verschlüsselung
{
    public interface IPasswort
    {
        string getPasswort(int Länge);
    }
}
