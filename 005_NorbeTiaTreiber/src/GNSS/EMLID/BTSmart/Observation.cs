/*
 * Data model for a JSON satellite observation message, exposed through gsBindableBase properties.
 * DeserializePayload reads the object at payload.payload. Update takes over another instance's
 * satellite lists and count object by reference and marks this one Updated.
 * AddEpochenSatelliteInfos then turns the rover and base satellites into an epoch's satellite list
 * and per-constellation counts, doing nothing before the first Update. A satellite's constellation
 * and PRN come from the first letter and the rest of its index string.
 */
using NorbeTia.Treiber.NMEA;
using static NorbeTia.Treiber.NMEA.GSV.Satellite;
using IXRITRA.Funktionen.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using static NorbeTia.Treiber.NMEA.EpochenAbschluss;

namespace NorbeTia.Treiber.GNSS.EMLID.BTSmart
{
    public class Observation: gsBindableBase
    {
        private SatellitesCount _SatellitesCount=new SatellitesCount();

        [JsonPropertyName("satellites_count")]
        public SatellitesCount SatellitesCount
        {
            get { return _SatellitesCount; }
            set { SetProperty(ref _SatellitesCount, value); }
        }

        private Satellites_Observation _Satellites = new Satellites_Observation();

        [JsonPropertyName("satellites")]
        public Satellites_Observation Satellites
        {
            get { return _Satellites; }
            set { SetProperty(ref _Satellites, value); }
        }


        public bool Updated { get; private set; } = false;

        public void Update(Observation observation)
        {
            Updated = true;
            Satellites = observation.Satellites;
            SatellitesCount = observation.SatellitesCount;
        }

        public void AddEpochenSatelliteInfos(ref EpochenAbschluss epoch)
        {
            try
            {
                if (!Updated) return;

                // Rover satellites come first, then base satellites; a satellite listed in both
                // appears twice.
                epoch.Satellites = 
                    Satellites.Rover.Concat<SatelliteBase>(Satellites.Base).Select(s => s.GetSatellitenInfo()).ToList();

                // Only GPS, GLONASS, Galileo and BeiDou get per-system counts; QZSS, IRNSS and
                // unknown entries still count in SatsInView.
                epoch.GPS_Info.Sichtbar = epoch.Satellites.Count(s => s.System == Treiber.NMEA.GSV.Satellite.SatelliteSystem.GPS);
                epoch.GLONASS_Info.Sichtbar = epoch.Satellites.Count(s => s.System == Treiber.NMEA.GSV.Satellite.SatelliteSystem.GLONASS);
                epoch.GALILEO_Info.Sichtbar = epoch.Satellites.Count(s => s.System == Treiber.NMEA.GSV.Satellite.SatelliteSystem.GALILEO);
                epoch.BEIDOU_Info.Sichtbar = epoch.Satellites.Count(s => s.System == Treiber.NMEA.GSV.Satellite.SatelliteSystem.BEIDOU);

                epoch.Genauigkeiten.SatsInView = epoch.Satellites.Count;
                // SatsInUse takes the message's valid count and is not derived from the list.
                epoch.Genauigkeiten.SatsInUse = SatellitesCount.Valid;
            }
            catch (Exception e)
            {
                // The epoch keeps whatever fields were set before the exception.
                IXRITRA.Logging.SerilogExtension.Logger.ForContext<Observation>().Error(e, "");
            }
        }

        /// <summary>
        /// Expects the message's payload object to contain a further payload property; if either is
        /// missing, GetProperty throws KeyNotFoundException.
        /// </summary>
        public static Observation DeserializePayload(JsonDocument document)
        {
            JsonElement root = document.RootElement;
            root = root.GetProperty("payload");
            return JsonSerializer.Deserialize<Observation>(root.GetProperty("payload"));
        }
    }

    public class SatellitesCount:gsBindableBase
    {
        private int _Rover = 0;

        [JsonPropertyName("rover")]
        public int Rover
        {
            get { return _Rover; }
            set { SetProperty(ref _Rover, value); }
        }

        private int _Base = 0;

        [JsonPropertyName("base")]
        public int Base
        {
            get { return _Base; }
            set { SetProperty(ref _Base, value); }
        }

        private int _Valid = 0;

        [JsonPropertyName("valid")]
        public int Valid
        {
            get { return _Valid; }
            set { SetProperty(ref _Valid, value); }
        }

        /// <summary>
        /// Copies the three values one by one, whereas Observation.Update replaces the whole count
        /// object.
        /// </summary>
        public void Update(SatellitesCount satellitesCount)
        {
            Valid = satellitesCount.Valid;
            Rover = satellitesCount.Rover;
            Base = satellitesCount.Base;
        }
    }

    public class Satellites_Observation : gsBindableBase
    {

        private List<RoverSatellite> _Rover = new List<RoverSatellite>();

        [JsonPropertyName("rover")]
        public List<RoverSatellite> Rover
        {
            get { return _Rover; }
            set { SetProperty(ref _Rover, value); }
        }
        private List<BaseSatellite> _Base = new List<BaseSatellite>();

        [JsonPropertyName("base")]
        public List<BaseSatellite> Base
        {
            get { return _Base; }
            set { SetProperty(ref _Base, value); }
        }

        /// <summary>
        /// Takes over the caller's list instances, so later changes to those lists show here too.
        /// </summary>
        public void Update(Satellites_Observation satellites)
        {
            Rover = satellites.Rover;
            Base = satellites.Base;
        }
    }

    public abstract class SatelliteBase:gsBindableBase
    {
        [JsonPropertyName("satellite_index")]
        public string SatelliteIndex { get; set; } = String.Empty;

        [JsonPropertyName("signal_to_noise_ratio")]
        public int SignalToNoiseRatio { get; set; }

        [JsonIgnore]
        public SatelliteSystem SatelliteSystem
        {
            get
            {
                // An empty or whitespace index gives UNKNOWN; otherwise the first letter decides,
                // e.g. "E11" is Galileo.
                if (String.IsNullOrWhiteSpace(SatelliteIndex)) return SatelliteSystem.UNKNOWN;

                switch (SatelliteIndex[0])
                {
                    case 'G':
                        return SatelliteSystem.GPS;
                    case 'R':
                        return SatelliteSystem.GLONASS;
                    case 'E':
                        return SatelliteSystem.GALILEO;
                    case 'C':
                        return SatelliteSystem.BEIDOU;
                    case 'J':
                        return SatelliteSystem.QZSS;
                    case 'I':
                        return SatelliteSystem.IRNSS;
                    default:
                        return SatelliteSystem.UNKNOWN;
                }

            }
        }


        /// <summary>
        /// Splits the index into system and PRN: "G05" gives GPS with PRN "05"; an empty index
        /// leaves PRN unset.
        /// </summary>
        public EpochenSatellitenInfo GetSatellitenInfo()
        {
            EpochenSatellitenInfo Rückgabe = new EpochenSatellitenInfo();
            Rückgabe.System = this.SatelliteSystem;

            if (!String.IsNullOrWhiteSpace(this.SatelliteIndex))
            {
                Rückgabe.PRN = this.SatelliteIndex.Substring(1);
            }

            Rückgabe.SNR = this.SignalToNoiseRatio;

            return Rückgabe;
        }
    }

    public class RoverSatellite: SatelliteBase
    {
        public override string ToString()
        {
            return $"SatelliteIndex: {SatelliteIndex}\nSignalToNoiseRatio: {SignalToNoiseRatio}";
        }
    }

    public class BaseSatellite: SatelliteBase
    {
        public override string ToString()
        {
            return $"SatelliteIndex: {SatelliteIndex}\nSignalToNoiseRatio: {SignalToNoiseRatio}";
        }
    }
}
