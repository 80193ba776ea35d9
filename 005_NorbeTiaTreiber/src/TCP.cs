/*
 * Connects to a host over TCP, reads the stream line by line in the background and passes each
 * non-blank line to the TextEmpfangen event, optionally appending it to a log file. OpenAsync
 * creates the client and a StreamReader on its network stream, then starts Datenlesen. The writing
 * methods and both stream properties use that reader's base stream, so they need a successful
 * OpenAsync first. CloseAsync disposes reader and client and sets both fields to null. TestAsync
 * only probes the connection with a separate client.
 */
using NorbeTia.Treiber.Socket;
using IXRITRA.Logging;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace NorbeTia.Treiber
{
    /// <summary>
    /// Tcp Socket
    /// </summary>
    public class TCP : iGsTextStreamSocket
    {
        /// <summary>
        /// Set by OpenAsync and cleared by CloseAsync, which also makes the reading loop's
        /// condition false.
        /// </summary>
        TcpClient? socket;

        StreamReader? Leser;

        public string Name => "TCP/IP";
        public string Alias => Name;
        public string NMEALogFile { get; }

        public string Hostname { get; }
        public int Port { get; set; }

        bool LogError = true;
        public TCP(string Hostname, string NMEALogFile)
        {
            this.NMEALogFile = NMEALogFile;

            Port = 9001;
            this.Hostname = Hostname;

            // An address with a port overrides the default 9001, e.g. "gerät:9002" gives Hostname
            // "gerät" and Port 9002. If the part after the colon is not a number, TryParse yields
            // 0 and Port becomes 0. Only the first two parts after Split are used.
            if (Hostname != null && Hostname.Contains(":"))
            {
                string[] Adressteile = Hostname.Split(':');
                Hostname = Adressteile[0];
                this.Hostname = Hostname;
                string Port = Adressteile[1];

                int.TryParse(Port, out int iPort);

                this.Port = iPort;
            }
        }

        public event EventHandler<TextEmpfangenEventHandler>? TextEmpfangen;

        /// <summary>
        /// Both properties return the same network stream of the reader and throw if no connection
        /// is open.
        /// </summary>
        public Stream InputStream => Leser!.BaseStream;

        public Stream OutputStream => Leser!.BaseStream;

        public async Task CloseAsync()
        {
            await Task.Run(() =>
            {
                if (Leser != null)
                {
                    Leser.Close();
                    Leser.Dispose();
                    Leser = null;
                }

                if (socket != null)
                {
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                }
            });
        }


        public async Task<bool> OpenAsync()
        {
            try
            {
                 socket = new TcpClient();

                 // Wait(5000) limits the connection attempt to five seconds; after a timeout
                 // Connected stays false and the method returns false.
                 await Task.Run(() => socket.ConnectAsync(Hostname, Port).Wait(5000));

                if (socket != null && socket.Connected)
                {
                    Leser = new StreamReader(socket.GetStream());
                    // Not awaited, so the reading loop keeps running after OpenAsync has returned
                    // true.
                    Datenlesen();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                if (socket != null)
                {
                    socket.Dispose();
                    Leser = null;
                }

                return false;
            }
        }

        internal void LOGData(string Line)
        {
            if (!string.IsNullOrWhiteSpace(NMEALogFile))
            {
                try
                {
                    File.AppendAllText(NMEALogFile, Line + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    // LogError limits error logging to the first failed write; later failures are
                    // dropped silently.
                    if (LogError)
                    {
                        LogError = false;
                        Helfer.Logger.Error(ex);
                    }
                }
            }
        }

        public async Task<bool> TestAsync()
        {
            try
            {
                using TcpClient socket = new TcpClient();
                // Uses its own temporary client, so an open connection held in the fields is not
                // touched.
                await Task.Run(() => socket.ConnectAsync(Hostname, Port).Wait(5000));

                bool connected = socket != null && socket.Connected;

                if(socket != null)
                {
                    socket.Close();
                }

                return connected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// async void with an empty catch: any read error, including one from a connection closed
        /// by CloseAsync, ends the loop without notice to the caller.
        /// </summary>
        async void Datenlesen()
        {
            try
            {
                while (socket != null && socket.Connected)
                {
                    var zeile = await Leser.ReadLineAsync();

                    // ReadLineAsync returns null at end of stream (the receiver closed the
                    // connection), which ends the loop.
                    if (zeile == null)
                    {
                        break;
                    }

                    // Blank lines are neither logged nor passed on.
                    if (!string.IsNullOrWhiteSpace(zeile))
                    {
                        LOGData(zeile);

                        if (TextEmpfangen != null)
                        {
                            TextEmpfangen(this, new TextEmpfangenEventHandler(zeile));
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public async Task WriteLineAsync(string Line)
        {
            Line += Environment.NewLine;
            await Write(Line);
        }
        public async Task Write(string Data)
        {
            // Encoding.ASCII turns each character outside ASCII into '?'.
            byte[] MessageBuffer = Encoding.ASCII.GetBytes(Data);
            await Leser.BaseStream.WriteAsync(MessageBuffer, 0, MessageBuffer.Length);
        }

        public async Task Write(byte[] Data)
        {
            await Leser.BaseStream.WriteAsync(Data, 0, Data.Length);
        }
    }
}
