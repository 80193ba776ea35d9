/*
 * Watches Bluetooth discovery for a device whose name exactly equals the constructor's search term
 * and that is not yet bonded. It starts bonding that device and keeps it in Gerät. The pairing
 * code polls GefundenUndVerbunden. That method turns true only once the device's bond state
 * reaches Bonded, so merely finding the device is not enough.
 */
using System;

using Android.App;
using Android.Bluetooth;
using Android.Content;

using IXRITRA.Funktionen;

using GEOXF = IXRITRA.XF.Forms.Progress;

namespace NorbeTiaLT.Droid
{
	[BroadcastReceiver (Exported = false)]
	[IntentFilter (new [] { BluetoothDevice.ActionFound })]
	public class BlueToothDeviceBroadcastReciever : BroadcastReceiver
	{

		public static BluetoothAdapter Adapter { get { return BluetoothAdapter.DefaultAdapter; } }


		GEOXF.frmProgress frmp;
		string Suchbgeriff = "";

		public BlueToothDeviceBroadcastReciever ()
		{
		}

		public BlueToothDeviceBroadcastReciever (string GeräteName)
		{
			Suchbgeriff = GeräteName;
		}

		public BluetoothDevice Gerät { get; set; }


		public bool Gefunden
		{
			get
			{
				if (Gerät != null)
				{
					return true;
				}
				return false;
			}

		}

		public bool GefundenUndVerbunden ()
		{
			// Gefunden is checked first, so Gerät is never read while it is null.
			if (Gefunden && (Gerät.BondState == Bond.Bonded))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public override void OnReceive (Context context, Intent intent)
		{
			var action = intent.Action;

			switch (action)
			{
				case BluetoothDevice.ActionFound:

					var device = (BluetoothDevice)intent.GetParcelableExtra (BluetoothDevice.ExtraDevice);
					if ((device.Name == Suchbgeriff) && (device.BondState != Bond.Bonded))
					{
						try
						{
							device.CreateBond ();
							// Gerät is set only after CreateBond returns without throwing. A later
							// match replaces it.
							Gerät = device;
						}
						catch (Exception ex)
						{
							ex.Ereignislog ();
						}
					}
					break;

				case BluetoothAdapter.ActionDiscoveryStarted:
					break;

				case BluetoothAdapter.ActionDiscoveryFinished:
					break;

				default:
					break;
			}

		}

	}
}
