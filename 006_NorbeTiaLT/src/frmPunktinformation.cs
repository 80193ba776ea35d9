/*
 * Shows the stored measurement data of the project manager's current step and a map below it. The
 * constructor reads `AktuellerSchritt` once and builds a four-column grid. The grid holds
 * coordinates, GNSS quality values, measurement time, epoch count, satellite count and the
 * `GNSS_VRS` value, each paired with a caption. The map's position-centering flag is saved and
 * switched off while the page is built. `OnAppearing` zooms the map to the step's graphic
 * coordinate after a short delay, and `OnDisappearing` writes the saved flag back.
 */
using NorbeTiaLT.Controls;
using NorbeTiaLT.KartenZeichnen;
using IXRITRA.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorbeTiaLT
{
    /// <summary>
    /// Page whose whole layout is created in code in the constructor; no values are refreshed after
    /// construction.
    /// </summary>
    class frmPunktinformation : GsMobileLitePage
    {
        /// <summary>
        /// Logger tagged with this page type, used for the trace calls in the constructor and in
        /// OnAppearing.
        /// </summary>
        ILogger Log = App.Log.ForContext<frmPunktinformation>();

        /// <summary>
        /// Map control created in the constructor; OnAppearing and OnDisappearing dereference it,
        /// so it must be assigned before either runs.
        /// </summary>
        GsGrafik map;
        /// <summary>
        /// Copy of the map's centering flag taken in the constructor before it is set to false;
        /// OnDisappearing restores the map from this copy.
        /// </summary>
        bool KarteAufPositionZentrieren = false;
public frmPunktinformation()
        {
            Log.TraceStart(".ctor");
            Padding = new Thickness(20);
            // Read once here: all labels below are text snapshots of this step, while OnAppearing
            // reads AktuellerSchritt again, so a step change in between would zoom to a different
            // point than the one shown.
            NorbeTia.Datenbank.Projekt.Berechnungsschritt item = NorbeTiaLT.Klassen.Projektmanager.Instanz.AktuellerSchritt;

            // Called before any layout is built, passing this page, the step's 3D coordinate and
            // its BEM value.
            NorbeTiaLT.Klassen.GsTestPunktKlasse.AddIxritraPunktTest(this, item.Get3DKoordinate(), item.Werte.BEM);

            // The title template receives the step's P1 value as its only format argument.
            Title = string.Format(Klassen.Konstanten.Texte.PunktInfoTitel, item.Werte.P1);

            Grid Tabelle = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Star widths give a 1:2:1:1 split. With 20 padding on each side of a 400 wide page,
            // the 360 left become 72, 144, 72 and 72; the wide second column holds the coordinate
            // values.
            Tabelle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Tabelle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            Tabelle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Tabelle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Rows 0 to 9 size to their labels; the last row (index 10) is Star and takes all
            // remaining height for the map frame.
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto  }); 
            Tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star  }); 

            // Section heading; added without a position, so it lands in row 0, column 0, and then
            // spans columns 0 and 1.
            IXRITRA.XF.Controls.GsLabel tmpLabel = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.B, NamedSize.Subtitle)
            {
                FontAttributes = FontAttributes.Bold,
                Text = Klassen.Konstanten.Texte.PunktInfoKoordinaten,
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell
            };
            Tabelle.Children.Add(tmpLabel);
            Grid.SetColumnSpan(tmpLabel, 2);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfoY,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 0, 1);

            // Null shows as an empty cell; otherwise three decimals in the current culture, e.g.
            // 5432101.23456 becomes 5432101.235 (separator depends on culture).
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.Y == null ? string.Empty : item.Werte.Y.Value.ToString("F3"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                FontFamily = "CascadiaCode",
                Margin = new Thickness(0,0,0,0)
            }, 1, 1);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfoPDOP,
                HorizontalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 2, 1);

            // PDOP uses one decimal, e.g. 1.47 shows as 1.5; null gives an empty cell.
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.GNSS_PDOP == null ? string.Empty : item.Werte.GNSS_PDOP.Value.ToString("F1"),
                FontFamily = "CascadiaCode",
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 3, 1);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfoX,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 0, 2);

            // Unlike Y, the X text gets one leading space, so in the monospaced font it sits one
            // character further right than Y.
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.X == null ? string.Empty : " " + item.Werte.X.Value.ToString("F3"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                FontFamily = "CascadiaCode",
                Margin = new Thickness(0,0,0,0)
            }, 1, 2);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfo2DQualität,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 2, 2);
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.GNSS_KQ2D == null ? string.Empty : item.Werte.GNSS_KQ2D.Value.ToString("F3"),
                FontFamily = "CascadiaCode",
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 3, 2);

            // A GNSS_GEOID that is null or 0 leaves the suffix empty; any other value appends "
            // DHDN" to the Z caption.
            string geoidTxt = "";
            if (item.Werte.GNSS_GEOID.GetValueOrDefault() != 0)
            {
                geoidTxt = " DHDN";
            }
            // The caption joins PunktInfoZ, a space and the suffix, so with a geoid value there
            // are two spaces before DHDN.
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfoZ + " " + geoidTxt,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 0, 3);

            // Unlike the other values, a null Z is not shown as empty but as 0.000, because
            // GetValueOrDefault turns it into 0.
            decimal z = item.Werte.Z.GetValueOrDefault();
            // Left-padded to 12 characters for right alignment: 123.4567 becomes "123.457" (7
            // characters) plus 5 leading spaces. Longer values are not cut.
            string zzz = z.ToString("F3").PadLeft(12, ' ');
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = zzz,
                FontFamily = "CascadiaCode",
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 1, 3);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfo3DQualität,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 2, 3);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.GNSS_KQ3D == null ? string.Empty : item.Werte.GNSS_KQ3D.Value.ToString("F3"),
                FontFamily = "CascadiaCode",
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 3, 3);

            // Second heading in row 4, reusing tmpLabel so it can be given a column span after
            // being added.
            tmpLabel = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.B, NamedSize.Subtitle)
            {
                FontAttributes = FontAttributes.Bold,
                Text = Klassen.Konstanten.Texte.PunktInfoUhrzeitDerMessung,
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            };
            Tabelle.Children.Add(tmpLabel, 0, 4);
            Grid.SetColumnSpan(tmpLabel, 2);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfoUhrzeitStart,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 0, 5);
            // Date and time as day.month.two-digit-year and 24-hour time, e.g. 05.03.24 14:07:09;
            // null gives an empty cell. Spans columns 1 and 2 because the text is wider than one
            // value column.
            tmpLabel = new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.GNSS_DAT == null ? string.Empty : item.Werte.GNSS_DAT.Value.ToString("dd.MM.yy HH:mm:ss"),
                FontFamily = "CascadiaCode",
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            };
            Tabelle.Children.Add(tmpLabel, 1, 5);
            Grid.SetColumnSpan(tmpLabel, 2);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.EpochenLang,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 0, 6);
            // Epoch count in row 6, column 1, with default formatting; null gives an empty cell.
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.GNSS_ANZEP == null ? string.Empty : item.Werte.GNSS_ANZEP.Value.ToString(),
                FontFamily = "CascadiaCode",
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 1, 6);

            // Third heading in row 7, spanning columns 0 and 1 like the others.
            tmpLabel = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.B, NamedSize.Subtitle)
            {
                FontAttributes = FontAttributes.Bold,
                Text = Klassen.Konstanten.Texte.PunktInfoGenauigkeit,
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            };
            Tabelle.Children.Add(tmpLabel, 0, 7);
            Grid.SetColumnSpan(tmpLabel, 2);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfoSatelliten,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 0, 8);
            // Satellite count with default formatting; null gives an empty cell.
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.GNSS_SV == null ? string.Empty : item.Werte.GNSS_SV.Value.ToString(),
                FontFamily = "CascadiaCode",
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 1, 8);

            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = Klassen.Konstanten.Texte.PunktInfoVRSkurz,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 0, 9);
            // Here null is not shown as empty: GetValueOrDefault yields the default value of the
            // underlying type, and that value is printed.
            Tabelle.Children.Add(new IXRITRA.XF.Controls.GsLabel
            {
                Text = item.Werte.GNSS_VRS.GetValueOrDefault().ToString(),
                FontFamily = "CascadiaCode",
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                TextColor = Klassen.Konstanten.Farben.TextFarbeHell,
                Margin = new Thickness(0,0,0,0)
            }, 1, 9);

            // Einfügen der Karte, direkt unterhalb der Punktinformationen
            map = new GsGrafik(this);
            map.HorizontalOptions = LayoutOptions.FillAndExpand;
            map.VerticalOptions = LayoutOptions.FillAndExpand;
            // The frame wraps the map with no padding and a 10 unit gap above it, separating it
            // from the last text row.
            var frame = new Frame
            {
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0D,
                CornerRadius = 5,
                Content = map,

                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Placed in the Star row 10 and spanned over all four columns, so the map gets the
            // full width and the leftover height.
            Tabelle.Children.Add(frame, 0, 10);
            Grid.SetColumnSpan(frame, 4);

            // Save first, then switch off: the order matters, because reversing it would store
            // false and OnDisappearing would then leave centering off on the shared map.
            KarteAufPositionZentrieren = map.Karte.KarteAufPositionZentrieren;
            map.Karte.KarteAufPositionZentrieren = false;

            Content = Tabelle;
        }

        protected override void OnAppearing()
        {
            Log.TraceStart();
            // Base call first, then the zoom is started, so the base class runs before the map is
            // moved.
            base.OnAppearing();
            // The local function waits 100 ms before zooming. It takes the graphic coordinate from
            // the step that is current at that moment, not from the item read in the constructor.
            async System.Threading.Tasks.Task zoomToPosition()
            {
                await System.Threading.Tasks.Task.Delay(100);
                await map.Karte.ZoomToAsync(NorbeTiaLT.Klassen.Projektmanager.Instanz.AktuellerSchritt.GetGrafikKoordinate());
            }
            // The returned task is discarded, so OnAppearing returns at once and the zoom finishes
            // later; failures of the zoom are not handled here.
            var _ = Klassen.Konstanten.JoinableTaskFactory.RunAsync(zoomToPosition);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Restores the value captured in the constructor. Repeated appear/disappear cycles
            // restore the same value, while centering stays off again only until this method runs.
            map.Karte.KarteAufPositionZentrieren = KarteAufPositionZentrieren;
        }
    }
}
