using System.Collections.Concurrent;
using NorbeTia.Ixritra.Funktionen;
using NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Data;
using Serilog;
using Tmds.MDns;

namespace NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Client
{
    #region Netzwerkklasse 


    #endregion
}
