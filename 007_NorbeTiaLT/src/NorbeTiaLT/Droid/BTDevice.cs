/*
 * Wraps one Android Bluetooth device as a line-based text socket. OpenAsync connects an insecure
 * RFCOMM socket to the first service UUID the device reports. It then starts a background reader
 * that appends every non-blank line to the NMEA log file and raises TextEmpfangen for it. Writes
 * go straight to the socket's output stream, as ASCII text or raw bytes. InputStream, OutputStream
 * and both Write methods use the socket created in OpenAsync, and CloseAsync releases the reader
 * and the socket.
 */
using Android.Bluetooth;
using Android.Content;

using NorbeTia.Treiber.Socket;

using IXRITRA.Funktionen;
using IXRITRA.Logging;
using System;

using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace NorbeTiaLT.Droid
{
    public class BTDevice : iGsTextStreamSocket
    {
        private BluetoothSocket socket;
        private readonly BluetoothDevice device;

        private System.IO.StreamReader Leser;


        public string Name { 
            get
            { 
                return device.Name; 
            } 
        }

        /// <summary>
        /// Falls back to Name when the alias is null, empty or whitespace.
        /// </summary>
        public string Alias
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(device.Alias))
                {
                    return device.Alias;
                }
                else
                {
                    return Name;
                }
            }
        }

        public string NMEALogFile { get;  }

        /// <summary>
        /// Cleared after the first failed append, so an unwritable log file produces one error
        /// entry rather than one per received line.
        /// </summary>
        bool LogError = true;
		public BTDevice (BluetoothDevice device, string NMEALogFile)
		{
			this.device = device;
			this.NMEALogFile = NMEALogFile;
		}

		public System.IO.Stream InputStream => socket.InputStream;

		public System.IO.Stream OutputStream => socket.OutputStream;

		internal void LOGData(string Line)
        {
			if (!string.IsNullOrWhiteSpace(NMEALogFile))
            {
				try
				{
					File.AppendAllText(NMEALogFile, Line + System.Environment.NewLine);
				}
				catch(Exception ex)
                {
                    if (LogError)
                    {
						LogError = false;
						App.Log.ForContext<BTDevice>().Error(ex, "");
					}
				}
			}
        }

        public event System.EventHandler<TextEmpfangenEventHandler> TextEmpfangen;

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
            // Allows exactly two attempts. The first failure sets retry and loops again; the
            // second logs the exception and returns false.
            bool retry = false;
            while (true)
            {
                try
				{
					await Task.Run(() =>
					{
						// Uses the first UUID the device reports. Any exception here is handled by
						// the same retry logic as a failed connect.
						socket = device.CreateInsecureRfcommSocketToServiceRecord(device.GetUuids().FirstOrDefault().Uuid);
					});

					await socket.ConnectAsync();
					Leser = new StreamReader(socket.InputStream);
					// Not awaited: Datenlesen is async void, so OpenAsync returns true while
					// reading continues in the background.
					Datenlesen();
					return true;
				}
				catch (Exception ex)
                {
					if(socket != null)
                    {
						socket.Dispose();
						Leser = null;
                    }

					if (retry)
					{
						App.Log.ForContext<BTDevice>().Error(ex, "");
						return false;
					}
					else
                    {
						retry = true;
                    }
				}
            }
        }

		private async void Datenlesen()
		{
			try
			{
				// The loop stops once CloseAsync has nulled or closed the socket. Any exception
				// while reading ends the loop without notice.
				while ((socket != null) && (socket.IsConnected))
				{
					string buffer = null;

					var newData = await Leser.ReadLineAsync();
					// null: end of stream, the receiver closed the connection.
					if (newData == null)
						break;
					buffer = newData;

					// Blank lines are neither logged nor forwarded. Each line is written to the
					// log before subscribers receive it.
					if (!string.IsNullOrWhiteSpace(buffer))
					{
						LOGData(buffer);
						TextEmpfangen?.Invoke(this, new TextEmpfangenEventHandler(buffer));
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public async Task WriteLineAsync(string Line)
        {
            // CR LF is appended, so "GGA" goes out as five bytes.
            Line += "\r\n";
            await Write(Line);
        }

		public async Task Write(string Data)
		{
			// ASCII encoding gives one byte per character and turns each non-ASCII character into
			// '?'.
			var x = Encoding.ASCII.GetBytes(Data);

			await socket.OutputStream.WriteAsync(x, 0, x.Length);
		}
		public async Task Write (byte [] Data)
		{
			await socket.OutputStream.WriteAsync (Data, 0, Data.Length);
		}

	}
}
