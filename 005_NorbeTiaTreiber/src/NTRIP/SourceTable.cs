using System.Collections.Generic;

namespace NorbeTia.Treiber.NTRIP
{
    /// <summary>
    /// Die Quellentabelle eines NTRIP-Casters (Antwort auf "GET /"): je STR-Zeile ein Datenstrom.
    /// </summary>
    public class SourceTable
    {
        public List<NTRIPDataStream> DataStreams { get; } = new List<NTRIPDataStream>();

        /// <summary>
        /// Eine STR-Zeile, z.B. "STR;VRS_3_4G;Ort;RTCM 3.2;1004(1),1006(10);2;GPS+GLO;...".
        /// Feld 1 ist der Mountpoint, Feld 3 das Format.
        /// </summary>
        public class NTRIPDataStream
        {
            public string MountPoint { get; private set; }
            public string Format { get; private set; }

            public static NTRIPDataStream ParseFromString(string STR)
            {
                string[] felder = STR.Trim().Split(';');
                return new NTRIPDataStream
                {
                    MountPoint = felder.Length > 1 ? felder[1] : "",
                    Format = felder.Length > 3 ? felder[3] : "",
                };
            }
        }
    }
}
