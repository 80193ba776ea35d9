/*
 * Contract for Bluetooth access: switching the adapter on or off, listing paired devices as text
 * stream sockets, and pairing a named device with cancellation.
 */
using NorbeTia.Treiber.Socket;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.Bluetooth
{
    public interface IGsBluetooth
    {

        string LogFile { get; set; }

        List<iGsTextStreamSocket> GetParedDevices();

        Task<iGsTextStreamSocket> PairDeviceAsync(string Bezeichnung, System.Threading.CancellationTokenSource cts);

        bool IsEnabled();

        void SetEnabled(bool Enable);
    }
}
