// Stand-in for Android.Bluetooth of Mono.Android. The bonded devices are listed in the data folder's
// file "bluetooth.txt", one per line: name;address;127.0.0.1:port (lines starting with # are skipped).
// A BluetoothSocket's streams are a TCP connection to that port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Bluetooth
{
	public enum Bond
	{
		None = 10,
		Bonding = 11,
		Bonded = 12,
	}

	public class BluetoothManager : Java.Lang.Object
	{
		public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
	}

	public class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
		public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

		public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

		public static string GeräteDatei => Path.Combine(Android.Runtime.HostSchnittstelle.Datenordner, "bluetooth.txt");

		public bool IsEnabled { get; private set; } = true;

		public ICollection<BluetoothDevice> BondedDevices
		{
			get
			{
				if (!File.Exists(GeräteDatei))
					return new List<BluetoothDevice>();
				return File.ReadAllLines(GeräteDatei)
					.Where(z => !string.IsNullOrWhiteSpace(z) && !z.TrimStart().StartsWith("#"))
					.Select(z => z.Split(';'))
					.Where(t => t.Length >= 3)
					.Select(t => new BluetoothDevice(t[0].Trim(), t[1].Trim(), t[2].Trim()))
					.ToList();
			}
		}

		/// <summary>No other device is in reach: discovery starts and finishes without finding one.</summary>
		public bool StartDiscovery()
		{
			Android.App.Application.Context.SendBroadcast(new Intent(ActionDiscoveryStarted));
			Android.App.Application.Context.SendBroadcast(new Intent(ActionDiscoveryFinished));
			return true;
		}

		public bool Enable()
		{
			IsEnabled = true;
			return true;
		}

		public bool Disable()
		{
			IsEnabled = false;
			return true;
		}
	}

	public class BluetoothDevice : Java.Lang.Object
	{
		public const string ActionFound = "android.bluetooth.device.action.FOUND";
		public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

		/// <summary>The serial port profile's UUID.</summary>
		private const string Spp = "00001101-0000-1000-8000-00805f9b34fb";

		private readonly string _endpunkt;

		public BluetoothDevice(string name, string address, string endpunkt)
		{
			Name = name;
			Address = address;
			_endpunkt = endpunkt;
		}

		public string Name { get; }

		public string Alias => Name;

		public string Address { get; }

		public Bond BondState { get; private set; } = Bond.Bonded;

		public bool CreateBond()
		{
			BondState = Bond.Bonded;
			return true;
		}

		public ParcelUuid[] GetUuids() => new[] { new ParcelUuid(Java.Util.UUID.FromString(Spp)) };

		public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(_endpunkt);
	}

	public class BluetoothSocket : Java.Lang.Object
	{
		private readonly string _endpunkt;
		private TcpClient _client;

		internal BluetoothSocket(string endpunkt)
		{
			_endpunkt = endpunkt;
		}

		public bool IsConnected => _client != null && _client.Connected;

		public Stream InputStream => _client.GetStream();

		public Stream OutputStream => _client.GetStream();

		public async Task ConnectAsync()
		{
			int doppelpunkt = _endpunkt.LastIndexOf(':');
			var client = new TcpClient();
			await client.ConnectAsync(_endpunkt.Substring(0, doppelpunkt), int.Parse(_endpunkt.Substring(doppelpunkt + 1)));
			_client = client;
		}

		public void Close()
		{
			_client?.Close();
		}

		protected override void Dispose(bool disposing)
		{
			_client?.Dispose();
		}
	}
}

namespace Android.OS
{
	public class ParcelUuid : Java.Lang.Object
	{
		public ParcelUuid(Java.Util.UUID uuid)
		{
			Uuid = uuid;
		}

		public Java.Util.UUID Uuid { get; }
	}
}
