/*
 * Declares the contract for a text-based receiver link: it is opened and closed asynchronously,
 * accepts lines, strings or raw bytes, and raises TextEmpfangen for received text.
 */
using System;

using System.IO;

using System.Threading.Tasks;

using Serilog;
using NorbeTia.Treiber.TCPIP;
using NorbeTia.Treiber.GNSS;

namespace NorbeTia.Treiber.Socket
{
    /// <summary>
    /// Textbasierte Datenverbindung zu einem Empfänger
    /// </summary>
    public interface iGsTextStreamSocket
    {
        string Name { get; }
        string Alias { get; }
        event EventHandler<TextEmpfangenEventHandler> TextEmpfangen;
        Task<bool> OpenAsync();
        Task CloseAsync();
        Stream InputStream { get; }
        Stream OutputStream { get; }
        Task WriteLineAsync(string Line);
        Task Write(string Line);
        /// <summary>
        /// This overload sends raw bytes alongside the text writes.
        /// </summary>
        Task Write(byte[] Data);
        string NMEALogFile { get; }
    }

    #region Serial



    #endregion
}
