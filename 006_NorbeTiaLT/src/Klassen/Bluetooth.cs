
namespace NorbeTiaLT.Klassen
{
    /// <summary>
    /// Bluetooth
    /// </summary>
    public static class Bluetooth
    {
        /// <summary>
        /// Prüft ob BT aktiv ist
        /// </summary>
        /// <returns></returns>
        public static bool IsBluetoothEnabled() => Plugin.BLE.CrossBluetoothLE.Current.IsOn;
    }
}
