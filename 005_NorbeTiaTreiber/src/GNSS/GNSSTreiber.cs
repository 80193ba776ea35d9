using Serilog;
using System.Timers;

namespace NorbeTia.Treiber.GNSS
{
    /// <summary>
    /// How the receiver reaches the internet: no modem, an APN chosen by the app, or an APN set on
    /// the receiver.
    /// </summary>
    public enum eModemArt
    {
        keinInternesModem,
        ApnFreiEinstellbar,
        ApnUeberAntenne,
    }

    /// <summary>
    /// Identifies the loaded driver; ALTUSNR3 returns ALTUSNR3 here.
    /// </summary>
    public enum eGNSSTreiber
    {
        /// <summary>
        /// kein Treiber geladen
        /// </summary>
        KeinTreiber,

        #region Reale Antennenkomponenten

        #region Dummy Treiber

        /// <summary>
        /// Dummy Antenne zum testen
        /// </summary>
        GNSSDummy,

        #endregion


        #region Antennenkomponenten mit einfachen Protokoll

        SOUTHG1,

        SOUTHS82V,

        Intern,
        #endregion

        #region Altus Protokoll
        /// <summary>
        /// ALTUS NR3, NR2 - NMEA und SBF Protokoll
        /// </summary>
        ALTUSNR3,
        #endregion

        BTNMEA,

        EMLID_RS2_WIFI,

        EMLID_RS3_BT,

        EMLID_RS3_WIFI,

        EMLID_RX,

        EMLID_RX_BT_SMART,

        LeicaGS14,

        LeicaGS18,

        LeicaGS18_Tilt,

        PNR21,

        GLRM,

        #endregion

        #region Werte der App ohne Treiber in diesem Stand

        // Named by the app's profile and settings pages; no driver class exists for them here.
        Manuell,
        Arduino_UART,
        EMLIDRTKProTSTCP,
        EMLIDRTKProPlusTSTCP,
        EMLIDRTKProPlusSSTCP,
        GEONAV_INO_RTK,
        IXRITRA_NMEASTREAM,
        allRTKSTCPWlan,

        // The profile page's name of the RS3 over Wi-Fi: the EMLID_RS3_WIFI driver.
        RS3WifiRTK = EMLID_RS3_WIFI,

        #endregion
    }
}
