using System.Collections.Generic;

namespace NorbeTia.Treiber.TCPIP
{
  
    /// <summary>
    /// Für ein Interface auf den Empfänger
    /// </summary>
    public interface IHotSpotmanager
    {
        /// <summary>
        /// Alle Androiddevice aus dem Hotspotmanager
        /// </summary>
        /// <returns>Gefundene Empfänger</returns>
        List<HotspotDevice> GetHotspotDevices();

      
         
    }
}
