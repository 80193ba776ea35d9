/*
 * Draws a bubble level on a SkiaSharp canvas: a centre ring, a cross, and a bubble offset by the
 * current tilt. Start subscribes to one tilt source, chosen in the constructor: IMU data from GNSS
 * epochs, or the device accelerometer. It also starts a timer that repaints about 60 times a
 * second. Both handlers write _acceleration, which canvasView_PaintSurface reads to place the
 * bubble. Stop clears _läuft, which ends the timer, and unsubscribes the same source, so Start and
 * Stop belong together.
 */
using NorbeTia.Treiber.NMEA;
using Serilog;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Numerics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorbeTiaLT.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ctrlLibellendose : ContentView
    {
        private ILogger _log = App.Log.ForContext<ctrlDOP_horizontal>();
        /// <summary>
        /// The first accelerometer reading becomes the zero point. Stop does not reset this flag,
        /// so a restart keeps the original reference.
        /// </summary>
        private bool _blnErsterStart = true;
        private bool _ausschlag_anhand_imu = false;


        /// <summary>
        /// Ring colour is the shell background lightened by 0.1 luminosity, and
        /// Current_PropertyChanged keeps it in step.
        /// </summary>
        private readonly SKPaint _paintMittelPunkt = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = ColorFromKonst(Shell.GetBackgroundColor(Shell.Current).AddLuminosity(0.1)),
            IsAntialias = true,
        };

        private readonly SKPaint _paintWeißeLinie = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.White,
            StrokeWidth = 1f
        };
        
        private readonly SKPaint _paintBlase = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = ColorFromKonst(Klassen.Konstanten.Farben.ControlHintergrundfarbe),
            IsAntialias = true,
        };

        public ctrlLibellendose()
        {
            // The IMU is used when the antenna is set to use it, except with the Arduino_UART
            // driver, which forces the accelerometer.
            _ausschlag_anhand_imu = App.Instance.GNSSAntenne.ImuVerwenden;

            if (App.Instance.GNSSAntenne.Treiber == NorbeTia.Treiber.GNSS.eGNSSTreiber.Arduino_UART)
                _ausschlag_anhand_imu = false;

            InitializeComponent();

            // Follows shell property changes so the ring colour tracks later background changes.
            Shell.Current.PropertyChanged += Current_PropertyChanged;
        }

        private void Current_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Shell.BackgroundColor):                    
                    _paintMittelPunkt.Color = ColorFromKonst(Shell.GetBackgroundColor(Shell.Current).AddLuminosity(0.1));
                        break;
            }
        }


        public void Start()
        {
            IXRITRA.Logging.SerilogExtension.TraceStart(_log, "Start");

            if (_ausschlag_anhand_imu)
            {
                _log.Information("Zeige Libelle");
                App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete += Setup_Using_Handler;
            }
            else
            {
                Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;
                try
                {
                    if (!Accelerometer.IsMonitoring)
                        Accelerometer.Start(SensorSpeed.UI);
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    _log.Warning(fnsEx, "");
                }
            }

            // Redraws about 60 times a second (1/60 s period) until Stop.
            _läuft = true;
            Device.StartTimer(TimeSpan.FromSeconds(1f / 60), () => {
                pnlZeichnung.InvalidateSurface();
                // Device.StartTimer repeats while this returns true, so setting _läuft to false in
                // Stop ends the repaint loop.
                return _läuft;
            });
        }

        private void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
        {
            // Raw device acceleration; the offset from the first reading, not the absolute value,
            // moves the bubble.
            _acceleration = e.Reading.Acceleration;

            if (_blnErsterStart)
            {
                _blnErsterStart = false;
                _startAcceleration = _acceleration;
            }
        }


        /// <summary>
        /// Draws in a 300-unit-wide space centred on the canvas, e.g. a 600-pixel surface gets
        /// scale 2. The ring has radius 100 and the cross arms reach ±120.
        /// </summary>
        private void canvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var surface = e.Surface;
            var canvas = surface.Canvas;

            canvas.Clear(SKColors.Transparent);

            var w = e.Info.Width;
            var h = e.Info.Height;

            canvas.Translate(w / 2, h / 2);
            canvas.Scale(w / 300f);

            canvas.DrawCircle(0, 0, _roundingValue, _paintMittelPunkt);

            var startX = 0.0f;
            var startY = 0.0f;
            if (!_ausschlag_anhand_imu)
            {
                startX = _startAcceleration.X;
                startY = _startAcceleration.Y;
            }
            // In accelerometer mode, start X 0.0 and current X 0.2 give x = -20 units. In IMU mode
            // the start is 0, so x is just -_acceleration.X * 100.
            var x = (startX - _acceleration.X) * _roundingValue;
            var y = (startY - _acceleration.Y) * _roundingValue;

            canvas.DrawCircle(x, y, 20, _paintBlase);
            canvas.DrawLine(-120, 0, 120, 0, _paintWeißeLinie);
            canvas.DrawLine(0, -120, 0, 120, _paintWeißeLinie);
        }


        private const float _roundingValue = 100;
        private bool _läuft;
        private Vector3 _acceleration;
        private Vector3 _startAcceleration;

        /// <summary>
        /// Skips epochs unless the IMU is active and compensating. It turns heading in degrees and
        /// tilt into a vector of length tilt × 0.06 and stores its components swapped. For example,
        /// tilt 5 at heading 90° gives Y = -0.3 and X ≈ 0, so _acceleration.X = -0.3, and
        /// PaintSurface places the bubble at x = 30.
        /// </summary>
        private void Setup_Using_Handler(object sender, NorbeTia.Treiber.NMEA.GPSHandler.GPSEpocheCompletedEventArgs e)
        {
            var imu = e.Value.Imu;
            if (imu.Aktiv == false || imu.Status != NorbeTia.Treiber.NMEA.EpochenAbschluss.EpochenImu.ImuStatusEnum.Kompensiere)
                return;

            var stärke = imu.TiltAngle;
            var richtung = imu.Heading * (Math.PI / 180);
            var Y = 0.0;
            var X = 0.0;

            Y = -Math.Sin(richtung) * (stärke * 0.06);
            X = Math.Cos(richtung) * (stärke * 0.06);
            _acceleration.X = (float)Y;
            _acceleration.Y = (float)X;
        }


        public void Stop()
        {
            IXRITRA.Logging.SerilogExtension.TraceStart(_log, "Stop");
            _läuft = false;

            if (_ausschlag_anhand_imu)
            {
                _log.Information("Beende Libelle");
                App.Instance.GNSSAntenne.GPSHandler.OnEpochComplete -= Setup_Using_Handler;
            }
            else
            {
                // Stops accelerometer monitoring whether or not Start began it, then detaches the
                // handler.
                Accelerometer.Stop();
                Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;
            }
        }


        /// <summary>
        /// Xamarin colour components run from 0 to 1 and are scaled to bytes, e.g. R 0.5 becomes
        /// 127 because the cast truncates 127.5.
        /// </summary>
        public static SKColor ColorFromKonst(Color farbe)
        {
            return new SKColor((byte)(farbe.R * 255), (byte)(farbe.G * 255), (byte)(farbe.B * 255), (byte)(farbe.A * 255));
        }
    }
}
