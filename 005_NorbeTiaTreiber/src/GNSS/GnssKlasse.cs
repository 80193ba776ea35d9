using System;
using System.Collections.Concurrent;
using System.Text.Json;


using Serilog;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.TCPIP;
using NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Data;


namespace NorbeTia.Treiber.GNSS
{
    /// <summary>
    /// Die Art der Verbindung an den GNSS Empfänger
    /// </summary>
    public enum eVerbindungsart
    {
        Bluetooth,
        TCPIP,
        BluetoothSmart,
        Datei,
        /// <summary>
        /// GeräteGPS is pinned to 100 while the others count up from 0, so new connection kinds can
        /// be added after Datei without shifting its stored value.
        /// </summary>
        GeräteGPS = 100
    }
 

    /// <summary>
    /// Interface zur Kopplung von GNSS Empfänger in der Android OS und dem NorbeTia
    /// </summary>
    public interface iInternGNSS
    {
        /// <summary>
        /// Received text arrives through this event, and StartNMEA and StopNMEA switch its delivery
        /// on and off.
        /// </summary>
        event EventHandler<TextEmpfangenEventHandler> TextEmpfangen;
        void StartNMEA();
        void StopNMEA();
    }

}
