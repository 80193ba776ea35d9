using System.Collections.Concurrent;
using NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Data;
using Serilog;

namespace NorbeTia.Treiber.GNSS.GeneralLaser.GRLM.Client
{
    #region Netzwerkklasse 


    #endregion
}
