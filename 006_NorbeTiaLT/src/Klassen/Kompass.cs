/*
 * Keeps one app-wide compass that publishes the magnetic heading and a GitterNord value, which is
 * the heading corrected by the local magnetic declination. StartAsync first computes the
 * declination with the WMM model for the last known location and the current UTC time. It then
 * subscribes to compass readings and starts the sensor if it is not running. Each reading updates
 * both bindable properties, wrapped to the 0–360 range. Stop and Dispose unsubscribe and stop the
 * sensor.
 */
using System;
using System.Threading.Tasks;

using Geo;


using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;

using Serilog;

using Xamarin.Essentials;

namespace NorbeTiaLT.Klassen;

public class Kompass : gsBindableBase, IDisposable
{
    private readonly ILogger _log = SerilogExtension.Logger.ForContext<Kompass>();

    /// <summary>
    /// The constructor is private, so this is the only instance.
    /// </summary>
    public static Kompass Current { get; } = new Kompass();

    /// <summary>
    /// Der Magnetkompasswinkel
    /// 0 - 360 Grad.
    /// </summary>
    public double HeadingMagneticNorth
    {
        get => this._headingMagneticNorth;
        private set => this.SetProperty(ref this._headingMagneticNorth, value);
    }
    private double _headingMagneticNorth = 0.0;

    public double GitterNord
    {
        get => this._gitterNord;
        private set => this.SetProperty(ref this._gitterNord, value);
    }
    private double _gitterNord = 0.0;

    /// <summary>
    /// Read-only and without change notification, so bindings see a new declination only through
    /// the next GitterNord update.
    /// </summary>
    public double MagneticDeclination
    {
        get => this._magneticDeclination;
    }
    private double _magneticDeclination = 0.0;

    private Kompass()
    {
    }

    public async Task StartAsync()
    {
        this._log.TraceStart();

        try
        {
            // The last known location can be null; declination then stays at its previous value, 0
            // on first start. Without location permission or service the call throws, and the
            // compass still starts below.
            Xamarin.Essentials.Location geolocation = await Geolocation.GetLastKnownLocationAsync();

            if (geolocation != null)
            {
                this._log.Information("berechne Deklination");
                Geo.Geomagnetism.WmmGeomagnetismCalculator calculator = new Geo.Geomagnetism.WmmGeomagnetismCalculator();
                if (calculator != null)
                {
                    // A missing altitude is taken as 0 for the WMM calculation.
                    var result = calculator.TryCalculate(new CoordinateZ(geolocation.Latitude, geolocation.Longitude, geolocation.Altitude ?? 0),
                                                                                        DateTime.UtcNow);
                    if (result != null)
                    {
                        this._magneticDeclination = result.Declination;
                        this._log.Debug("Declination {Declination}", this._magneticDeclination);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            this._log.Error(ex, "Berechnung Deklination");
            // After an error the declination is 0, so GitterNord equals the magnetic heading.
            this._magneticDeclination = 0.0;
        }

        // Each call adds the handler again, so every StartAsync needs a matching Stop for the
        // handler to run once per reading.
        Compass.ReadingChanged += this.Compass_ReadingChanged;
        if (!Compass.IsMonitoring)
        {
            try
            {
                this._log.Information("starte Kompass");
                // Runs at UI speed with the low-pass filter switched on.
                Compass.Start(SensorSpeed.UI, true);
            }
            catch (FeatureNotSupportedException ex)
            {
                this._log.Warning(ex, "Xamarin.Essentials.Compass.Start FeatureNotSupportedException");
                // Feature not supported on device
            }
            catch (NullReferenceException ex)
            {
                this._log.Warning(ex, "Xamarin.Essentials.Compass.Start NullReferenceException");
                // Happens when readings come back too quickly
            }
            catch (Exception ex)
            {
                this._log.Error(ex, "Xamarin.Essentials.Compass.Start Exception");
            }
        }
    }

    public void Stop()
    {
        this._log.TraceStart();
        // Stops the platform compass whenever it is monitoring, whoever started it.
        Compass.ReadingChanged -= this.Compass_ReadingChanged;
        if (Compass.IsMonitoring)
            Compass.Stop();
    }

    private void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
    {
        this.HeadingMagneticNorth = e.Reading.HeadingMagneticNorth;

        // Wrapped by one step: heading 358 plus declination 3 gives 361, which becomes 1; heading
        // 1 with declination -3 gives -2, which becomes 358; exactly 360 stays 360.
        double gn = this.HeadingMagneticNorth + this.MagneticDeclination;
        if (gn < 0.0) gn = 360.0 + gn;
        else if (gn > 360.0) gn = gn - 360.0;
        this.GitterNord = gn;
    }

    /// <summary>
    /// Disposing only stops the shared instance; Current stays usable and can be started again.
    /// </summary>
    public void Dispose()
    {
        this.Stop();
    }
}
