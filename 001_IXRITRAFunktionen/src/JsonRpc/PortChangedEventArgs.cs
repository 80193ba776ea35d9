/*
 * Carries the new port number to PortChanged handlers.
 */
namespace IXRITRA.Funktionen.JsonRpc
{
    public class PortChangedEventArgs
    {
        public PortChangedEventArgs(int Port)
        {
            this.Port = Port;
        }

        public int Port { get; }
    }
}
