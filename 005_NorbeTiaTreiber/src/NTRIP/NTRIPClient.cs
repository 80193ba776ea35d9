/*
 * Connects to an NTRIP caster over TCP, streams its RTCM correction data into a GNSS receiver, and
 * sends the receiver's GGA positions back to the caster. StartNTRIP opens a socket, sends an
 * HTTP-style GET for a mount point and arms an asynchronous receive loop in which WaitForData and
 * OnDataReceived re-arm each other through the shared 128-byte buffer. The first reply must
 * contain "ICY 200" before later chunks are passed to the GNSS object. While connected, GGA
 * sentences from the receiver's fix event go out at most once per second. GetSourceTableAsync and
 * TestenAsync each open their own short-lived TcpClient, and StopNTRIP tears the streaming session
 * down.
 */
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.NMEA;
using IXRITRA.Logging;
using Microsoft.VisualStudio.Threading;
using Serilog;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.NTRIP
{
    using Socket = System.Net.Sockets.Socket;

    public class NTRIPClient : IDisposable
    {
        private Socket _socket;
        private string _username;
        private string _password;
        private IPEndPoint _ipEndpoint;
        /// <summary>
        /// One buffer shared by the streaming receive loop, the ICY handshake check and
        /// TestenAsync, so a test run during streaming writes into the same bytes.
        /// </summary>
        private byte[] _rtcmDataBuffer = new byte[128];
        /// <summary>
        /// May be null (second constructor); then no GGA is sent and received corrections go
        /// nowhere, though the receive loop still re-arms.
        /// </summary>
        private BasisGNSS _gnss;

        #region "Eigenschaften"

        /// <summary>
        /// Set on each forwarded correction chunk and reset to null by StopNTRIP, so null means no
        /// data since the last start.
        /// </summary>
        public DateTime? LetzteNtripAntwort { get; internal set; }
        /// <summary>
        /// MinValue makes the first GGA after a start or stop pass the one-second throttle at once.
        /// </summary>
        public DateTime LetzterGgaDatensatz { get; internal set; } = DateTime.MinValue;

        /// <summary>
        /// Reference station ID taken from the most recent message 1006 seen at the start of a
        /// received chunk.
        /// </summary>
        public uint? Refstationid { get; internal set; }

        public string TestenMeldung { get; internal set; }

        #endregion
        private ILogger log = Helfer.Logger.ForContext<NTRIPClient>();

        #region "Konstruktoren"
        /// <summary>
        /// strUserName and strPassword must not be null because their Length is read before
        /// trimming; an empty user name leaves out the Authorization header.
        /// </summary>
        public NTRIPClient(IPEndPoint Server, string strUserName, string strPassword, BasisGNSS Antenne)
        {
            log = Helfer.Logger.ForContext<NTRIPClient>();
            log.TraceStart();
            _gnss = Antenne;
            _ipEndpoint = Server;

            log.Debug($"Benutzername: {strUserName} # Length: {strUserName.Length}");
            log.Debug($"Kennwort: *** # Length: {strPassword.Length}");

            _username = strUserName.Trim();
            _password = strPassword.Trim();

            _gnss = Antenne;

            log.TraceStart();
            log.Information("Erstellt Verbindung zum NTRIP Server");
            log.Debug("IPAdresse: " + Server.Address.ToString());
            log.Debug("Port: " + Server.Port.ToString());
            log.Debug("Benutzername: " + _username + " # Length: " + _username.Length.ToString());
            log.Debug("Kennwort: *** # Length: " + _password.Length.ToString());
        }

        public NTRIPClient(IPEndPoint Server, string strUserName, string strPassword) : this(Server, strUserName, strPassword, null) { }
        #endregion

        #region "Private Methoden"

        /// <summary>
        /// Forwards only GGA sentences and throttles them: a sentence is sent only if at least 1.0
        /// s has passed since the last one. With the last send at 12:00:00.4, one at 12:00:01.2 is
        /// dropped and one at 12:00:01.5 is sent.
        /// </summary>
        private void Gps_NewGPSFix(object sender, NorbeTia.Treiber.NMEA.GPSHandler.GPSEventArgs e)
        {
            if (e.TypeOfEvent == GPSEventType.GGA)
            {
                if (DateTime.Now.Subtract(LetzterGgaDatensatz).TotalSeconds >= 1.0)
                {
                    LetzterGgaDatensatz = DateTime.Now;
                    SendGGALine(e.Sentence);
                }
            }
        }

        private void InitializeSocket()
        {

            log.TraceStart();

            // Closing any earlier socket and removing the fix handler first means a repeated
            // StartNTRIP neither leaks a socket nor subscribes Gps_NewGPSFix twice.
            StopNTRIP();
            _socket = new Socket(_ipEndpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            _socket.SendTimeout = 10000;
            _socket.ReceiveTimeout = 10000;
            log.TraceStop();
        }

        private byte[] CreateRequest(string strRequest)
        {
            // An empty strRequest gives "GET / ", which GetSourceTableAsync uses to ask the caster
            // for its source table.
            string strRequestHeader = $"GET /{strRequest} HTTP/1.1\r\n";
            strRequestHeader += "User-Agent: NTRIP NorbeTiaLT/1.0\r\n";

            if (!string.IsNullOrEmpty(_username))
            {
                string credentials = ToBase64($"{_username}:{_password}");
                strRequestHeader += $"Authorization: Basic {credentials}\r\n";
            }

            strRequestHeader += "Accept: */*\r\n";
            // Asks the caster to close the connection when it has finished, which lets
            // ReadToEndAsync in GetSourceTableAsync return.
            strRequestHeader += "Connection: close\r\n";
            strRequestHeader += "\r\n";

            // The Base64 credentials are replaced by *** before logging, so the Authorization
            // value never reaches the log.
            log.Debug("CreateRequest // Verbinde zum Service-Caster {0}",
                string.IsNullOrEmpty(_username) ? strRequestHeader : strRequestHeader.Replace(ToBase64($"{_username}:{_password}"), "***"));

            return System.Text.Encoding.ASCII.GetBytes(strRequestHeader);
        }

        /// <summary>
        /// Creates a new TcpClient on each call, separate from _socket, so source-table and test
        /// requests do not touch the streaming socket.
        /// </summary>
        private async Task<TcpClient> ConnectTcpClientAsync()
        {
            TcpClient client = new TcpClient(_ipEndpoint.AddressFamily);
            await client.ConnectAsync(_ipEndpoint.Address, _ipEndpoint.Port);
            return client;
        }


        private void ConnectSocket()
        {
            log.TraceStart();

            if (_gnss != null)
            {
                // Corrections stay unaccepted until OnDataReceived sees "ICY 200" in the caster's
                // reply and sets this back to true.
                _gnss.KorrekturDatenVerbunden = false;
            }

            if (!_socket.Connected)
            {
                log.Information("Starte Verbindung zum NTRIP Server");
                _socket.Connect(_ipEndpoint);
                if (_socket.Connected)
                {
                    log.Debug("sckt.Connected {0}", _socket.Connected);
                }
            }

            if (_gnss != null)
            {
                // Paired with the removal in StopNTRIP; InitializeSocket runs StopNTRIP first, so
                // only one subscription exists per session.
                _gnss.GPSHandler.NewGPSFix += Gps_NewGPSFix;
            }
        }

        /// <summary>
        /// Errors while shutting down are logged and swallowed. A second call finds _socket null
        /// and only resets the fix handler, flag and timestamps.
        /// </summary>
        public void StopNTRIP()
        {
            log.TraceStart();

            try
            {
                if (_gnss != null)
                {
                    _gnss.GPSHandler.NewGPSFix -= Gps_NewGPSFix;
                    _gnss.KorrekturDatenVerbunden = false;
                }

                if (_socket != null)
                {
                    if (_socket.Connected)
                    {
                        log.Verbose("Socker verbunden, Socket wird geschlossen");
                        _socket.Shutdown(SocketShutdown.Both);
                    }

                    log.Verbose("Socket beenden");
                    _socket.Close();

                    _socket = null;
                }
            }
            catch (Exception exp)
            {
                log.Error(exp, "");
            }

            LetzteNtripAntwort = null;
            LetzterGgaDatensatz = DateTime.MinValue;

            log.TraceStop();
        }
        #endregion

        #region "Öffentliche Subs"

        /// <summary>
        /// Returns null on timeout, on any other caught error, on an empty reply, or when the reply
        /// does not begin with "SOURCETABLE 200 OK"; otherwise it returns one data stream per line
        /// that starts with "STR".
        /// </summary>
        public async Task<SourceTable> GetSourceTableAsync()
        {
            log.TraceStart();

            return await Task.Run(async () =>
            {
                SourceTable result = new SourceTable();
                string responseData = null;

                try
                {
                    using (TcpClient client = await ConnectTcpClientAsync())
                    {
                        using (NetworkStream stream = client.GetStream())
                        {
                            byte[] request = CreateRequest("");
                            stream.Write(request, 0, request.Length);

                            StreamReader sr = new StreamReader(stream);
                            responseData = await sr.ReadToEndAsync();

                            stream.Close();
                        }

                        client.Close();
                    }
                }
                catch (SocketException S)
                {
                    log.Warning(S.Message);
                    // The timeout is recognised only by this exact message text; other socket
                    // errors are logged and then end in the null-response return below.
                    if (S.Message == "Connection timed out")
                    {
                        return null;
                    }
                    else
                    {
                        log.Error(S);
                    }
                }
                catch (Exception exp)
                {
                    log.Error(exp);
                }

                if (responseData == null)
                {
                    return null;
                }

                if (!responseData.StartsWith("SOURCETABLE 200 OK"))
                {
                    return null;
                }

                foreach (string line in responseData.Split('\n'))
                {
                    if (line.StartsWith("STR"))
                    {
                        result.DataStreams.Add(SourceTable.NTRIPDataStream.ParseFromString(line));
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Exceptions from connecting or reading are not caught here and reach the caller. The
        /// StopNTRIP call at the end also ends any running streaming session.
        /// </summary>
        public async Task<bool> TestenAsync(string MountPoint)
        {
            log.TraceStart();

            string rückgabe = "";

            using (TcpClient client = await ConnectTcpClientAsync())
            {
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] request = CreateRequest(MountPoint);
                    stream.Write(request, 0, request.Length);

                    // A single Read of at most 128 bytes; the check below looks only at what this
                    // first read placed in the shared buffer.
                    stream.Read(_rtcmDataBuffer, 0, _rtcmDataBuffer.Length);

                    rückgabe = Encoding.UTF8.GetString(_rtcmDataBuffer).Trim();

                    stream.Close();
                }

                client.Close();
            }

            TestenMeldung = rückgabe;

            log.Debug("Daten Empfangen: {0}", rückgabe);

            var testResult = false;

            if (rückgabe.Contains("ICY 200"))
            {
                testResult = true;
            }

            StopNTRIP();

            log.Debug("Rückgabe {0}", testResult);
            return testResult;
        }

        public void StartNTRIP(string MountPoint)
        {
            log.TraceStart();

            // Blocking stays on while connecting and sending the request, so both finish before
            // the receive loop is started in non-blocking mode.
            InitializeSocket();
            _socket.Blocking = true;
            ConnectSocket();
            _socket.Send(CreateRequest(MountPoint));
            _socket.Blocking = false;
            WaitForData(_socket, OnDataReceived);
        }

        /// <summary>
        /// Trims the sentence and appends CR LF. Nothing is sent when there is no connected socket,
        /// and errors are logged, not thrown.
        /// </summary>
        public void SendGGALine(string Data)
        {
            byte[] strBuf = Encoding.ASCII.GetBytes(Data.Trim() + "\r\n");
            try
            {
                if (_socket != null)
                {
                    if (_socket.Connected)
                    {
                        _socket.Send(strBuf);
                    }
                }
            }
            catch (SocketException S)
            {
                // A shut-down socket is matched by message text and logged only as a warning;
                // other socket errors are logged as errors.
                if (S.Message.Contains("The socket has been shut down"))
                {
                    log.Warning(S, "SendGGALine #1");
                }
                else
                {
                    log.Error(S, "SendGGALine #2");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "SendGGALine");
            }
        }

        /// <summary>
        /// The guard checks the _socket field, not sock, so once StopNTRIP has set it to null no
        /// new receive is started and the loop ends.
        /// </summary>
        private void WaitForData(Socket sock, AsyncCallback recieveData)
        {
            try
            {
                if (_socket != null)
                {
                    if (_socket.Connected)
                    {
                        sock.BeginReceive(
                            _rtcmDataBuffer,
                            0,
                            _rtcmDataBuffer.Length,
                            SocketFlags.None,
                            recieveData,
                            sock);
                    }
                }
            }
            catch (Exception)
            {
                log.Warning("Socket nicht verbunden, Daten können nicht empfangen werden: {0}", nameof(WaitForData));
            }
        }

        /// <summary>
        /// Reads len bits starting at bit pos, most significant bit first, and returns them as an
        /// unsigned number. With byte 3 = 0x3E and byte 4 = 0xE0, getbitu(buf, 24, 12) takes bits
        /// 0011 1110 1110 = 0x3EE = 1006.
        /// </summary>
        private uint getbitu(byte[] buff, uint pos, uint len)
        {
            uint value = 0;
            for (uint i = pos; i < pos + len; i++)
            {
                value = (uint)((value << 1) + ((buff[i / 8] >> (int)((7 - i % 8)) & 1u)));
            }

            return value;
        }



        /// <summary>
        /// Event, das ausgelöst wird, wenn Daten vom NTRIP-Server empfangen werden.
        /// </summary>
        /// <param name="ar">Das AsyncResult-Objekt mit den Daten.</param>
        private void OnDataReceived(IAsyncResult ar)
        {
            // Runs the callback body as an async task through the JoinableTaskFactory, so the
            // await on SendRTCMDataAsync can be used inside it.
            Helfer.JoinableTaskFactory.RunAsync(async () =>
            {
                Socket rtcmSocket;
                try
                {
                    rtcmSocket = (Socket)ar.AsyncState;

                    if ((rtcmSocket != null) && rtcmSocket.Connected)
                    {
                        // A count of 0 means the peer closed the connection; the code then falls
                        // through without re-arming, which ends the loop.
                        int anzahl = rtcmSocket.EndReceive(ar);
                        if (anzahl > 0)
                        {
                            try
                            {
                                if (_gnss != null)
                                {
                                    if (_gnss.KorrekturDatenVerbunden)
                                    {
                                        LetzteNtripAntwort = DateTime.Now;

                                        try
                                        {
                                            // In an RTCM 3 frame the first 24 bits hold the
                                            // preamble and the length, so the 12-bit message
                                            // number starts at bit 24 and, for 1006, the 12-bit
                                            // station ID follows at bit 36.
                                            var messageType = getbitu(_rtcmDataBuffer, 24, 12);

                                            // base station coordinates
                                            if (messageType == 1006)
                                            {
                                                Refstationid = getbitu(_rtcmDataBuffer, 36, 12);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error(ex, "");
                                        }

                                        // Only the bytes of this receive are passed on.
                                        await _gnss.SendRTCMDataAsync(_rtcmDataBuffer.AsSpan(0, anzahl).ToArray());
                                    }
                                    else
                                    {
                                        // Before the handshake the whole buffer, including bytes
                                        // left over from earlier reads, is decoded and searched
                                        // for the caster's "ICY 200" reply.
                                        var MeldungEmpfangen = Encoding.ASCII.GetString(_rtcmDataBuffer);
                                        if (MeldungEmpfangen.Contains("ICY 200"))
                                        {
                                            log.Debug("NTRIP Client ICY 200 OK");
                                            _gnss.KorrekturDatenVerbunden = true;
                                        }
                                        else
                                        {
                                            log.Debug("NTRIP Client: " + MeldungEmpfangen);
                                        }
                                    }
                                }
                            }
                            catch (Exception exp)
                            {
                                // Errors whose message contains this text are logged as warnings;
                                // every other error from handling the chunk is logged as an error,
                                // and the loop goes on either way.
                                if (exp.Message.Contains("Gatt write characteristic FAILED"))
                                {
                                    log.Warning(exp.ToString(), "Error #1: ");
                                }
                                else
                                {
                                    log.Error(exp, "Error #1: ");
                                }
                            }
                            // The next receive is started only after this chunk has been handled,
                            // because every receive shares _rtcmDataBuffer. It is started also
                            // when the chunk threw, so the stream goes on.
                            WaitForData(rtcmSocket, OnDataReceived);

                            return;
                        }
                    }
                }
                catch (SocketException ex)
                {
                    // Socket errors end the receive loop, because WaitForData is not called again
                    // on this path. The listed messages are logged as warnings, and the rest as
                    // errors.
                    if (ex != null)
                    {
                        switch (ex.Message)
                        {
                            case "Network subsystem is down":
                            case "interrupted":
                            case "Connection reset by peer":
                                log.Warning(ex, ex.Message);
                                break;
                            default:
                                log.Error(ex, "Error #3:");
                                break;
                        }
                    }
                    else
                    {
                        log.Error(ex, "Error #4: ");
                    }
                }
                catch (Exception exp)
                {
                    log.Error(exp, "Error #2: ");
                }
            });
        }
        #endregion

        #region "Private Methoden"
        /// <summary>
        /// Encodes "user:password" for Basic authentication using ASCII, so each non-ASCII
        /// character becomes '?'. For example, "user:pass" gives "dXNlcjpwYXNz".
        /// </summary>
        private string ToBase64(string str)
        {
            System.Text.Encoding encoding = Encoding.ASCII;

            var encodedDataAsBytes = new byte[encoding.GetByteCount(str)];

            encodedDataAsBytes = encoding.GetBytes(str);

            return Convert.ToBase64String(encodedDataAsBytes, 0, encodedDataAsBytes.Length);
        }
        #endregion

        /// <summary>
        /// Disposing only runs StopNTRIP, which unhooks the fix handler and closes the streaming
        /// socket; the TcpClients from the other methods are closed by their own using blocks.
        /// </summary>
        public void Dispose()
        {
            StopNTRIP();
        }
    }
}
