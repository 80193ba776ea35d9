using Serilog;
using Microsoft.VisualStudio.Threading;
using System.Security.Cryptography;
using NorbeTia.Treiber.TCPIP;
using System.Text.Json.Serialization;
using NorbeTia.Treiber.Socket;

namespace NorbeTia.Treiber.GNSS.EMLID.BTSmart
{
    #region SUbklasse


    /// <summary>
    /// Zustand der Tilt Kompensation
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum eTiltInfoState
    {
        /// <summary>
        /// Fehler während der Kalibrierung,
        /// Kompensation wurde deaktiviert
        /// </summary>
        fatal_error,
        /// <summary>
        /// Ausgleichungsprozesseninitialisierung
        /// <para>Kompensation wird nicht unterstützt </para>
        /// </summary>
        setup,
        /// <summary>
        /// 1. Stehende Haltung des Instrumentes
        /// <para>alignment_timeout (default 5s)</para>
        /// <para>Instrument muss während der Kalibrierung vollständig still stehen</para>
        /// </summary>
        alignment,
        /// <summary>
        /// 2. Kalibrierung. Während der Kalibrierung sollte das Instrument geneigt werden.
        /// <para>calibration_timeout (default 120s) </para>
        /// </summary>
        compensating
    }

    /// <summary>
    /// Hinweise zum Verlust während des Abgleichprozesses
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum eTiltInfoNotification
    {
        /// <summary>
        ///  Hinweise ausgeschaltet
        /// </summary>
        none,
        /// <summary>
        /// Instrument wurde während des Ausrichtungsvorgangs verschoben Richtung schnelle Motion
        /// </summary>
        fast_motion,
        /// <summary>
        /// GNSS-Daten von schlechter Qualität oder zum Filter fehlen für die letzten 5 - 10 Sekunden
        /// </summary>
        bad_gnss,
        /// <summary>
        /// Schätzer filter Verlust mit hoher Qualität GNSS-Daten
        /// </summary>
        filter_fault
    }
    #endregion
}
