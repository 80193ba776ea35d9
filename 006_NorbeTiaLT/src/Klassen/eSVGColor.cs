/*
 * Three colour variants, hell, farbig and dunkel, with hell as the default value.
 */
namespace NorbeTiaLT.Klassen
{
    public enum eSVGColor
    {
        hell,
        farbig,
        dunkel
    }
}
