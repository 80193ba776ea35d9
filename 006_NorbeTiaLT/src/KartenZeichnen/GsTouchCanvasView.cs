/*
 * Shows the map on a single SkiaSharp canvas view whose transform matrix changes with touch
 * gestures and zoom requests. Touch events from the TouchEffect are converted to canvas pixels and
 * tracked per finger in a dictionary. They become one- or two-finger manipulations that are
 * post-concatenated onto Matrix, and Massstab is then recomputed from the matrix scale. Each paint
 * applies Matrix, records the device and local clip bounds, and hands the canvas plus the last
 * fetched WMS map to the project's graphic display. SetMapAsync sends those recorded bounds to the
 * selected WMS service, so each map request reflects the latest paint.
 */
using Serilog;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.VisualStudio.Threading;
using NorbeTiaLT.KartenZeichnen.WMS;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.Klassen;
using System.Diagnostics;
using IXRITRA.Logging;
using Xamarin.Essentials;

namespace NorbeTiaLT.KartenZeichnen
{
    public class GsTouchCanvasView : SKCanvasView
    {
        #region Properties

        Serilog.ILogger _log = App.Log.ForContext<GsTouchCanvasView>();

        /// <summary>
        /// Turns finger movements into incremental transform matrices; it is created with Mode set
        /// to Scale and is used only from Manipulate.
        /// </summary>
        TouchManipulationManager _touchManager { get; set; }

        /// <summary>
        /// Generic Singleton Instance
        /// </summary>
        private static GsTouchCanvasView _current;

        /// <summary>
        /// Generic Singleton Instance
        /// </summary>
        public static GsTouchCanvasView Current
        {
            get
            {
                // Creates the single instance on first access and attaches its TouchEffect to
                // Effects. _current is assigned only after the constructor returns, which is why
                // the constructor's duplicate check passes on this first creation.
                if (_current == null)
                {
                    _current = new GsTouchCanvasView();
                    _current.Effects.Add(_current.TouchEffect);
                }
                return _current;
            }
        }

        /// <summary>
        /// Raised when a lone touch is released after moving less than 5 as reported by
        /// DistanceMoved; the release point is converted to graphic coordinates through Matrix.
        /// </summary>
        public event EventHandler<SKPoint> KarteGeklickt;

        /// <summary>
        /// Local (graphic) and device clip bounds captured in OnPaintSurface; SetMapAsync sends
        /// them to the WMS service, so they keep their default values until the first paint.
        /// </summary>
        private SKRect _zeichenMaße;
        private SKRectI _geräteMaße;

        /// <summary>
        /// Karte beim nächsten Zeichnen automatisch auf aktuelle Position zentrieren
        /// </summary>
        private bool _KarteAufPositionZentrieren = false;
        /// <summary>
        /// Follow mode: while true, GPS position updates re-centre the map instead of only
        /// repainting. Switching it on zooms to the current position at once, and any touch press
        /// or move switches it off.
        /// </summary>
        public bool KarteAufPositionZentrieren
        {
            get { return _KarteAufPositionZentrieren; }
            set
            {
                if (value != _KarteAufPositionZentrieren)
                {
                    _KarteAufPositionZentrieren = value;
                    if (value)
                    {
                        _ = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                                            {
                                                await Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.ZoomToAsync();
                                                // After that zoom, a selected non-empty WMS service
                                                // cancels follow mode again by writing the field
                                                // directly, so no change notification is raised for
                                                // it.
                                                if (_ausgewählterWMS != null && !_ausgewählterWMS.IstLeer())
                                                {
                                                    _log.Verbose("WMS Dienst aktiv, dann nicht permanent auf aktuelle Position Zoom");
                                                    _KarteAufPositionZentrieren = false;
                                                }
                                            });
                    }

                    OnPropertyChanged();
                }
            }
        }
        
        /// <summary>
        /// Last GPS position that caused a redraw or re-centre; new positions are compared with it
        /// to ignore changes of 0.03 or less.
        /// </summary>
        private SKPoint _LetztePosition = new SKPoint();
        /// <summary>
        /// Display DPI divided by 0.0254, the number of metres in an inch. Faktor divides this by
        /// Massstab to get the matrix scale, and Manipulate divides it by the matrix scale to get
        /// Massstab back.
        /// </summary>
        private float _DpiCm = (float)IXRITRA.XF.Funktionen.Anwendung.Bildschirm.GetDisplayDpi() / 0.0254f;
        /// <summary>
        /// Currently selected WMS service; while null, no map background is requested and touch
        /// releases skip the map refresh.
        /// </summary>
        private BaseWms _ausgewählterWMS = null;

        #region Locking Touches

        /// <summary>
        /// Ids of fingers seen as Pressed; Moved, Released and Cancelled events for any other id
        /// are ignored.
        /// </summary>
        private List<long> _touchIds = new List<long>();

        #endregion

        private SKMatrix _Matrix;
        /// <summary>
        /// Per-finger positions read by Manipulate; only changed inside ProcessTouchEvent while
        /// _locker is held.
        /// </summary>
        private Dictionary<long, TouchManipulationInfo> _touchDictionary = new Dictionary<long, TouchManipulationInfo>();

        private TouchEffect _touchEffect = null;

        private object _locker = new object();
        /// <summary>
        /// Last map image returned by the WMS service; static, passed to every paint and replaced
        /// by each SetMapAsync call.
        /// </summary>
        private static WmsKarte _aktuelleWmsKarte;
        #endregion

        #region Methods

        /// <summary>
        /// Namenloser Standardkonstruktor
        /// </summary>
        public GsTouchCanvasView()
        {
            _log.Information("GsTouchCanvasView->Ctor()");
            // Refuses a second instance once Current holds one, so the view is meant to be
            // obtained only through Current.
            if (_current != null)
                throw new NotSupportedException("Es kann nur eine Instanz von einem TouchCanvasView existieren");
            // must be white for blend support
            BackgroundColor = Color.White;
            // Starts with the identity transform, so graphic coordinates equal canvas pixels until
            // the first zoom or gesture.
            Matrix = SKMatrix.CreateIdentity();
            _touchManager = new TouchManipulationManager { Mode = TouchManipulationMode.Scale };

            // Assigning through the property setter also subscribes Value_TouchAction and sets
            // Capture.
            TouchEffect = new TouchEffect();
            TouchEffect.Capture = true;

            // Subscribes to GPS position changes; the handler either repaints or re-centres the
            // view.
            Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.PropertyChanged += AktuellePosition_PropertyChanged;
        }
        /// <summary>
        /// Scale applied by ZoomToAsync when no positive zoom level is given.
        /// </summary>
        private const int constStandardZoomToMasstab = 1000;

        private void AktuellePosition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Schwerpunkt")
            {
                var distInMeters = Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.Schwerpunkt.GetDistanceTo(_LetztePosition);
                // Only moves of more than 0.03 from the last recorded position count. Example: a
                // step of 0.02 is ignored and _LetztePosition stays where it is, so several small
                // steps add up until their total exceeds 0.03.
                if (distInMeters > 0.03)
                {
                    _LetztePosition = Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.Schwerpunkt;

                    // In follow mode the zoom itself repaints, so InvalidateSurface is only needed
                    // otherwise.
                    if (_KarteAufPositionZentrieren)
                    {
                        var dummy = Konstanten.JoinableTaskFactory.RunAsync(async () => await Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.ZoomToAsync());
                    }
                    else
                    {
                        InvalidateSurface();
                    }
                }
            }
        }

        #endregion

        #region Properties

        public SKMatrix Matrix
        {
            get
            {
                return _Matrix;
            }
            private set
            {
                _Matrix = value;
            }
        }

        public TouchEffect TouchEffect
        {
            get
            {
                return _touchEffect;
            }
            private set
            {
                _touchEffect = value;
                // Setting the effect also forces Capture on and subscribes Value_TouchAction; the
                // private setter is used only in the constructor.
                value.Capture = true;
                value.TouchAction += Value_TouchAction;
            }
        }

        #endregion

        #region Touchhandling

        private void Value_TouchAction(object sender, TouchActionEventArgs e)
        {
            // Each touch is handled inside a JoinableTaskFactory task so the WMS refresh on
            // release can be awaited.
            _ = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                        {
                            _log.Verbose("Value_TouchAction");
                            var pt = e.Location;
                            // Converts the touch location from view units to canvas pixels by the
                            // ratio CanvasSize to Width; e.g. with Width 400 and CanvasSize.Width
                            // 1200, x = 100 becomes 300.
                            var point = new SKPoint((float)(CanvasSize.Width * pt.X / Width), (float)(CanvasSize.Height * pt.Y / Height));

                            switch (e.Type)
                            {
                                case TouchActionType.Pressed:
                                    // A press ends follow mode and registers the finger before it
                                    // is tracked.
                                    KarteAufPositionZentrieren = false;
                                    _touchIds.Add(e.Id);
                                    ProcessTouchEvent(e.Id, e.Type, point);
                                    break;
                                case TouchActionType.Moved:
                                    KarteAufPositionZentrieren = false;
                                    // Moves of unregistered fingers are dropped; registered ones
                                    // update Matrix and repaint.
                                    if (_touchIds.Contains(e.Id))
                                    {
                                        ProcessTouchEvent(e.Id, e.Type, point);
                                        InvalidateSurface();
                                    }
                                    break;
                                case TouchActionType.Released:
                                    
                                    // Karteklick?
                                    if(_touchDictionary.Count == 1)
                                    {
                                        // This check runs before ProcessTouchEvent removes the
                                        // finger, so a lone finger is still counted. When two
                                        // fingers were down, the first release sees a count of 2
                                        // and raises no click.
                                        var touch = _touchDictionary.LastOrDefault();
                                        if(touch.Value != null && touch.Value.DistanceMoved() < 5)
                                        {
                                            // Klick
                                            KarteGeklickt?.Invoke(this, Matrix.GetGrafikKoordinate(point));
                                        }
                                    }

                                    if (_touchIds.Contains(e.Id))
                                    {
                                        ProcessTouchEvent(e.Id, e.Type, point);
                                        _touchIds.Remove(e.Id);
                                        // With a map service selected, a new map is fetched for
                                        // the clip bounds of the last paint before repainting.
                                        if (_ausgewählterWMS != null)
                                            await RefreshMapAsync();
                                        InvalidateSurface();
                                    }
                                    break;
                                // Cancelled touches are dropped without applying their last
                                // position and without a map refresh.
                                case TouchActionType.Cancelled:
                                    if (_touchIds.Contains(e.Id))
                                    {
                                        ProcessTouchEvent(e.Id, e.Type, point);
                                        _touchIds.Remove(e.Id);
                                        InvalidateSurface();
                                    }
                                    break;
                            }
                        });
        }


        /// <summary>
        /// Requests the map again from the selected service; _ausgewählterWMS must be non-null,
        /// which every caller in this file checks first.
        /// </summary>
        public async Task RefreshMapAsync()
        {
            _log.TraceStart("RefreshMapAsync");
            await SetMapAsync(_ausgewählterWMS);
        }

        public async Task SetMapAsync(BaseWms WMSDienst)
        {
            _ausgewählterWMS = WMSDienst;
            // Uses the clip bounds from the last OnPaintSurface, then repaints so the new map
            // image is drawn.
            _aktuelleWmsKarte = await WMSDienst.GetMapAsync(_zeichenMaße, _geräteMaße);
            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            _log.TraceStart("OnPaintSurface");
            base.OnPaintSurface(e);

            try
            {
                var canvas = e.Surface.Canvas;
                canvas.Clear();
                // The state is saved so that Restore undoes the matrix applied next.
                canvas.Save();

                var matrix = Matrix;
                canvas.Concat(ref matrix);
                // Captures the visible area in device pixels and, after the matrix, in graphic
                // coordinates; these feed the next WMS request.
                _ = canvas.GetDeviceClipBounds(out _geräteMaße);
                _ = canvas.GetLocalClipBounds(out _zeichenMaße);

                // All map content is drawn by the graphic display, which also receives the last
                // WMS map image.
                Projektmanager.Instanz.GrafikAnzeige.Zeichnen(canvas,_aktuelleWmsKarte);
                canvas.Restore();
            }
            catch (Exception ex)
            {
                // Drawing errors are logged instead of propagating out of the paint callback.
                ex.Ereignislog();
            }
        }

        #endregion

        private void ProcessTouchEvent(long id, TouchActionType type, SKPoint location)
        {
            _log.Verbose("ProcessTouchEvent");
            // Manipulate reads the whole dictionary, so every change to it and every manipulation
            // runs under this lock.
            lock (_locker)
            {
                switch (type)
                {
                    case TouchActionType.Pressed:
                        // A repeated press for an id already tracked is ignored and keeps its
                        // first point.
                        if (!_touchDictionary.ContainsKey(id))
                        {
                            _touchDictionary.Add(id, new TouchManipulationInfo
                            {
                                PreviousPoint = location,
                                NewPoint = location,
                                FirstPoint = location
                            });
                        }
                        break;

                    case TouchActionType.Moved:
                        if (_touchDictionary.ContainsKey(id))
                        {
                            var info = _touchDictionary[id];
                            info.NewPoint = location;
                            Manipulate();
                            // The previous point catches up after each move, so the next move
                            // contributes only its own delta, and at most one finger has differing
                            // points whenever Manipulate runs.
                            info.PreviousPoint = info.NewPoint;
                        }
                        break;

                    case TouchActionType.Released:
                        if (_touchDictionary.ContainsKey(id))
                        {
                            // The final position is applied before the finger is removed.
                            _touchDictionary[id].NewPoint = location;
                            Manipulate();
                            _touchDictionary.Remove(id);
                        }
                        break;
                    case TouchActionType.Cancelled:
                        if (_touchDictionary.ContainsKey(id))
                        {
                            _touchDictionary.Remove(id);
                        }
                        break;
                }
            }
        }

        private int _Massstab = 500;
        public int Massstab
        {
            get { return _Massstab; }
            set
            {
                // Kept within 10 to 250000 by LimitValue; ZoomToAsync sets it and Manipulate
                // recomputes it from the matrix.
                _Massstab = Funktionen.LimitValue(value, 10, 250000);
            }
        }

        /// <summary>
        /// Position=DPI*Faktor
        /// </summary>
        /// <returns></returns>
        float Faktor()
        {
            // Pixels per graphic unit at the current Massstab; e.g. with _DpiCm 6000 and Massstab
            // 1000 the factor is 6.
            return _DpiCm / Massstab;
        }

        /// <summary>
        /// Zeigt ein Element oder einen Bereich in der Bildschirmmitte an
        /// </summary>
        /// <param name="punkt"></param>
        /// <param name="zoomLevel">>0 Maßstab wird gesetzt</param>
        public async Task ZoomToAsync(SKPoint punkt, int zoomLevel=-1)
        {
            _log.Debug("ZoomTo Point {@Point} Level {ZoomLevel}", punkt, zoomLevel);
            // Waits 100 ms, then computes and stores the new matrix in a continuation on the
            // current scheduler.
            await Task.Delay(100).ContinueWith((a) =>
            {
                // A positive zoomLevel becomes Massstab and anything else falls back to 1000; the
                // setter still clamps, so a level of 5 results in 10.
                if (zoomLevel > 0) Massstab = zoomLevel; else Massstab = constStandardZoomToMasstab;
                // Scales by Faktor and shifts punkt to the origin, then moves the origin to the
                // canvas centre. Example: with Faktor 6, punkt (100,50) and a 1200x800 canvas,
                // (100,50) maps to (600−600, 300−300) + (600,400) = (600,400), the centre.
                var matrix = SKMatrix.CreateScaleTranslation(Faktor(), Faktor(), -(punkt.X * Faktor()), -(punkt.Y * Faktor()));
                
                matrix = matrix.PostConcat(SKMatrix.CreateTranslation((float)CanvasSize.Width/ 2, (float)CanvasSize.Height/ 2));
                var matrixChanged = true;
                // The matrices are compared through their joined Values text to decide whether the
                // map must be fetched again.
                var matrixData = string.Join(";", matrix.Values);
                var matrixDataOld = string.Join(";", Matrix.Values);
                matrixChanged = matrixData != matrixDataOld;

                _log.Debug("matrixData {0} => {1}", matrixData, matrixDataOld);
                _log.Debug("matrixChanged {0}", matrixChanged);
                Matrix = matrix;
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Because | binds tighter than &&, this reads as: a service is selected and
                    // (there is no map yet or the matrix changed). In that case the view repaints
                    // first so the paint records the new clip bounds, then waits 100 ms and
                    // fetches the map for them.
                    if (_ausgewählterWMS!=null && (_aktuelleWmsKarte == null) | matrixChanged)
                    {
                        InvalidateSurface();
                        await Task.Delay(100);
                        await RefreshMapAsync();
                    }
                    else
                    {
                        InvalidateSurface();
                    }
                });
            }, TaskScheduler.Current);
            

            // Once the delayed step has run, a selected non-empty WMS service ends follow mode, so
            // the WMS map is not re-centred on every GPS update.
            if (_KarteAufPositionZentrieren && _ausgewählterWMS != null && !_ausgewählterWMS.IstLeer())
            {
                _log.Verbose("WMS Dienst aktiv, dann nicht permanent auf aktuelle Position Zoomen");
                _KarteAufPositionZentrieren = false;
            }
        }

        private void Manipulate()
        {
            // Copies the tracked fingers into an array and builds one incremental transform from
            // them.
            var infos = new TouchManipulationInfo[_touchDictionary.Count];
            _touchDictionary.Values.CopyTo(infos, 0);

            var touchMatrix = SKMatrix.CreateIdentity();

            // Do regular manipulation with one finger
            if (infos.Length == 1)
            {
                var previousPoint = infos[0].PreviousPoint;
                var newPoint = infos[0].NewPoint;

                // With one finger, the manager gets its previous and new points plus the canvas
                // centre mapped through the current Matrix.
                var centerPoint = Matrix.MapPoint(CanvasSize.Width / 2, CanvasSize.Height / 2);

                touchMatrix = _touchManager.OneFingerManipulate(previousPoint, newPoint, centerPoint);
            }

                // Rotate and scale with two fingers
            else if (infos.Length >= 2)
            {
                // With two or more fingers, only the first two entries are used. Only one finger
                // moves per event, and index selects it: if entry 0 is unchanged, index is 0 and
                // entry 1 is the moving one. The moving finger's previous and new points go in as
                // prevPoint and pivotPoint, and the still finger's point as the last argument.
                var index = infos[0].NewPoint == infos[0].PreviousPoint ? 0 : 1;

                var newPoint = infos[index].NewPoint;
                var pivotPoint = infos[1 - index].NewPoint;
                var prevPoint = infos[1 - index].PreviousPoint;

                touchMatrix = _touchManager.TwoFingerManipulate(prevPoint, pivotPoint, newPoint);
            }

            var mtx = Matrix;
            // The incremental transform is appended after the existing matrix, and Massstab is
            // then derived back as _DpiCm / ScaleX, e.g. 6000 / 6 = 1000.
            mtx = mtx.PostConcat(touchMatrix);
            Matrix = mtx;
            // Massstab ermitteln
            Massstab = Convert.ToInt32(_DpiCm / mtx.ScaleX);
        }


        /// <summary>
        /// Rechteck von links oben bis rechts unten in Grafikkoordinaten
        /// </summary>
        /// <returns></returns>
        public SKRect GetBoundryBox()
        {
            // Maps the canvas pixel corners (0,0) and CanvasSize through Matrix into graphic
            // coordinates, giving the visible map area.
            var lu = Matrix.GetGrafikKoordinate(new Point(0, 0));
            var ro = Matrix.GetGrafikKoordinate(new Point(CanvasSize.Width, CanvasSize.Height));
            return new SKRect
            {
                Left = lu.X,
                Top = lu.Y,
                Right = ro.X,
                Bottom = ro.Y
            };
        }
    }
}
