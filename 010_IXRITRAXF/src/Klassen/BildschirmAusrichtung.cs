/*
 * Works out how the device is held from accelerometer readings. The constructor subscribes to the
 * shared Accelerometer event, and Start and Stop switch the sensor on and off. Each reading may
 * update a stored rotation of 0, 90 or 180 degrees, and GetRotation turns that value into an
 * eOrientation. Dispose stops the sensor and removes the subscription.
 */
using Serilog;
using System;
using Xamarin.Essentials;

namespace IXRITRA.XF.Klassen
{
    public class BildschirmAusrichtung : IDisposable
    {
        /// <summary>
        /// Starts at 0, so GetRotation reports LandscapeLinks until a reading sets another value.
        /// </summary>
        private int Rotation;
        private readonly ILogger Logger = Log.Logger.ForContext<BildschirmAusrichtung>();

        public BildschirmAusrichtung()
        {
            // The handler is attached on construction, but readings only arrive once Start has
            // been called.
            Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;
        }

        /// <summary>
        /// Startet das Accelerometer
        /// </summary>
        public void Start()
        {
            Logger.Verbose("Start");
            Logger.Information("Started das Accelerometer");
            // Checked first, because the sensor is shared and may already have been started
            // elsewhere.
            if (!Accelerometer.IsMonitoring)
                Accelerometer.Start(SensorSpeed.UI);
        }

        /// <summary>
        /// Stoppt das Accelerometer
        /// </summary>
        public void Stop()
        {
            Logger.Verbose("Stop");
            Logger.Information("Stoppt das Accelerometer");
            if (Accelerometer.IsMonitoring)
                Accelerometer.Stop();
        }

        /// <summary>
        /// Gibt aus wie das Gerät gehalten wird.
        /// Funktion kann nur verwendet werden wenn das Accelerometer gestartet wurde
        /// </summary>
        public BildschirmRotation GetRotation()
        {
            Logger.Verbose("GetRotation");
            Logger.Information($"Wenn Rotation gleich 0 ist wird Portrait zurückgegeben ansonsten wird Landscape zurückgegeben");

            var br = new BildschirmRotation();

            br.RotationInGrad = this.Rotation;
            // Rotation only ever holds 0, 90 or 180, so every stored value matches one case.
            switch (this.Rotation)
            {
                case 0:
                    br.Orientation = eOrientation.LandscapeLinks;
                    break;
                case 90:
                    br.Orientation = eOrientation.Portrait;
                    break;
                case 180:
                    br.Orientation = eOrientation.LandscapeRechts;
                    break;
            }
            return br;
        }

        private void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
        {
            var data = e.Reading;
            // The readings come in units of g; multiplying by 9.81 gives m/s², which is the scale
            // the thresholds below use.
            var x = data.Acceleration.X * 9.81;
            var y = data.Acceleration.Y * 9.81;
            Console.WriteLine($"X: {x} Y: {y}");


            // Readings that match no branch leave Rotation unchanged. Example: x = 8.5 and y = 2
            // gives 0; x = -5 and y = 2 gives 180; x = 1 and y = 9.5 gives 90; x = 5 and y = 2
            // keeps the previous value.
            if (y < 9)
            {
                if (x >= 7.5)
                    Rotation = 0;
                else if (x >= -11 && x <= -3) Rotation = 180;
            }
            else
            {
                if (x >= -3 && x <= 3)
                    Rotation = 90;
            }
        }



        public void Dispose()
        {
            Stop();
            // Removing the handler lets the static Accelerometer event stop holding this instance.
            Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;
        }

        public enum eOrientation
        {
            LandscapeLinks,
            Portrait,
            LandscapeRechts
        }


        public class BildschirmRotation
        {
            public BildschirmRotation() { }
            public int RotationInGrad { get; set; }
            public eOrientation Orientation { get; set; }
        }
    }
}
