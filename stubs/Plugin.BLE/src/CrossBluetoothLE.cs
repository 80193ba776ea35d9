// Stands in for Plugin.BLE's CrossBluetoothLE / IBluetoothLE (only IsOn is called, 006 Klassen/Bluetooth.cs).
// Headless, Bluetooth is the host's stand-in (bonded devices reached over 127.0.0.1), which is always switched on.
namespace Plugin.BLE
{
	public interface IBluetoothLE
	{
		bool IsOn { get; }
	}

	public static class CrossBluetoothLE
	{
		private sealed class HostBluetoothLE : IBluetoothLE
		{
			public bool IsOn => true;
		}

		public static IBluetoothLE Current { get; } = new HostBluetoothLE();
	}
}
