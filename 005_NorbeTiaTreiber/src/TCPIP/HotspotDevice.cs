namespace NorbeTia.Treiber.TCPIP
{
    /// <summary>
    /// Ein Gerät im Hotspot des Telefons; IHotSpotmanager liefert sie. Kein Aufrufer liest ein
    /// Feld davon.
    /// </summary>
    public class HotspotDevice
    {
    }
}
