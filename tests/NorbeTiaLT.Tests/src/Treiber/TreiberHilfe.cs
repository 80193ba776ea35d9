using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NorbeTia.Treiber.Socket;
using Xunit;

namespace NorbeTiaLT.Tests.Treiber
{
    // The drivers share GPSHandler.Current (static), so every test that builds a driver runs in this one collection.
    [CollectionDefinition("Treiber")]
    public class TreiberSammlung { }

    /// <summary>
    /// A receiver link without a device: lines the test hands in arrive as TextEmpfangen, writes are kept, and
    /// Antwort may answer each written line (as a receiver answers its commands).
    /// </summary>
    public class TestSocket : iGsTextStreamSocket
    {
        public readonly List<byte[]> Bytes = new List<byte[]>();
        public readonly List<string> Zeilen = new List<string>();
        public Func<string, IEnumerable<string>> Antwort = z => Array.Empty<string>();
        /// <summary>How many of the next byte writes fail, as on a dropped connection.</summary>
        public int Schreibfehler;

        public string Name => "Test";
        public string Alias => "Test";
        public string NMEALogFile => null;
        public Stream InputStream => null;
        public Stream OutputStream => null;
        public event EventHandler<TextEmpfangenEventHandler> TextEmpfangen;

        public Task<bool> OpenAsync() => Task.FromResult(true);
        public Task CloseAsync() => Task.CompletedTask;
        public Task Write(string Line) => WriteLineAsync(Line);

        public Task WriteLineAsync(string Line)
        {
            lock (Zeilen) Zeilen.Add(Line.Trim());
            foreach (var z in Antwort(Line.Trim()))
                Task.Run(() => Senden(z));
            return Task.CompletedTask;
        }

        public Task Write(byte[] Data)
        {
            if (Schreibfehler > 0)
            {
                Schreibfehler--;
                throw new IOException("getrennt");
            }
            lock (Bytes) Bytes.Add(Data);
            return Task.CompletedTask;
        }

        public void Senden(string zeile) => TextEmpfangen?.Invoke(this, new TextEmpfangenEventHandler(zeile));
    }

    public static class Warten
    {
        /// <summary>Waits until the condition holds, at most the given seconds; returns whether it held.</summary>
        public static async Task<bool> BisAsync(Func<bool> bedingung, double sekunden = 10)
        {
            var ende = DateTime.UtcNow.AddSeconds(sekunden);
            while (!bedingung())
            {
                if (DateTime.UtcNow > ende) return false;
                await Task.Delay(20);
            }
            return true;
        }
    }
}
