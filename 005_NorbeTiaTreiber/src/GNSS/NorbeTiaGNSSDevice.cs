using System.Collections.Concurrent;


using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.TCPIP;
using Serilog;
using LiteDB;
using NorbeTia.Treiber.GNSS.EMLID.BTSmart;
using NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Data;


namespace NorbeTia.Treiber.GNSS
{
    #region Enums

    #endregion
}
