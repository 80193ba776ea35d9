/*
 * Touch event phases, from entry and press through moves to release, exit or cancel.
 */
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
