using IXRITRA.Logging;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorbeTiaLT.LeicaDisto
{
    /// <summary>
    /// Verbindung zum Leica DISTO (Bluetooth LE): Verbindungsstatus, empfangene Strecken und der
    /// Neigungswinkel zur letzten Strecke.
    /// </summary>
    public class Disto
    {
        private readonly ILogger _log = SerilogExtension.Logger.ForContext<Disto>();

        public bool IstVerbunden { get; private set; } = false;

        public event EventHandler<DistValueEventHandler> DistanzEmpfangen;

        public event EventHandler VerbindungsstatusAktualisiert;

        /// <summary>
        /// Wird mit dem nächsten Neigungswinkel (Grad) erfüllt; ResetWinkel wartet auf einen neuen.
        /// </summary>
        public TaskCompletionSource<double> LetzterWinkelCompletionSource { get; private set; } = new TaskCompletionSource<double>();

        public void ResetWinkel()
        {
            LetzterWinkelCompletionSource = new TaskCompletionSource<double>();
        }

        /// <summary>
        /// Sucht den DISTO über Bluetooth LE. Ohne BLE-Adapter (der Plugin.BLE-Ersatz hat keinen)
        /// wird kein Gerät gefunden: der DISTO bleibt getrennt, Strecken werden eingetippt.
        /// </summary>
        public Task StartScanningIfNotScanningAsync(CancellationTokenSource cts)
        {
            _log.Information("DISTO-Suche: kein Bluetooth-LE-Adapter, kein Gerät gefunden");
            IstVerbunden = false;
            VerbindungsstatusAktualisiert?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Eine vom DISTO empfangene Strecke in Metern
    /// </summary>
    public class DistValueEventHandler : EventArgs
    {
        public double value;

        public DistValueEventHandler(double value)
        {
            this.value = value;
        }
    }
}
