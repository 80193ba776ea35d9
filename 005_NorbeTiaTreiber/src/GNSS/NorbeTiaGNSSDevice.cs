using System.Collections.Concurrent;

using NorbeTia.Ixritra.Funktionen;
using NorbeTia.Ixritra.Resourcen;
using NorbeTia.Ixritra.Cut;
using NorbeTia.Ixritra.Mikroelements;
using NorbeTia.Ixritra.Microelements;

using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.GNSS.NMEA.Concret;
using NorbeTia.Treiber.TCPIP;
using Serilog;
using LiteDB;
using NorbeTia.Treiber.GNSS.EMLID.BTSmart;
using NorbeTia.Treiber.GNSS.GeneralLaser.PCorr;
using NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Data;
using static NorbeTia.Ixritra.Funktionen.Extendet;


namespace NorbeTia.Treiber.GNSS
{
    #region Enums

    #endregion
}
