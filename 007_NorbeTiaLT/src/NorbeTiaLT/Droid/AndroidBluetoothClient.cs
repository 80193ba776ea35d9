/*
 * Gives shared code access to Android Bluetooth through the Xamarin.Forms dependency service. Each
 * call looks up the system Bluetooth manager through MainActivity.Instanz, so that activity must
 * exist first. Bonded devices are wrapped as BTDevice text sockets, and each one carries the
 * current LogFile. Pairing by name first checks devices that are already bonded. If none matches,
 * it registers a BlueToothDeviceBroadcastReciever, starts discovery and polls once per second
 * until the receiver reports a bonded match or the token is cancelled.
 */
using Android.Bluetooth;
using Android.Content;
using Android.OS;

using NorbeTia.Treiber.Bluetooth;
using NorbeTia.Treiber.Socket;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using IXRITRA.Funktionen;
using IXRITRA.Logging;

using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(NorbeTiaLT.Droid.AndroidBluetoothClient))]

namespace NorbeTiaLT.Droid
{
    public class AndroidBluetoothClient : Java.Lang.Object, IGsBluetooth
    {

        /// <summary>
        /// This path is passed to each BTDevice when it is constructed, so set it before listing or
        /// pairing devices.
        /// </summary>
        public string LogFile { get; set; }


        public List<iGsTextStreamSocket> GetParedDevices()
        {
            var bluetoothManager = (BluetoothManager)MainActivity.Instanz.GetSystemService("bluetooth");
            // Returns null rather than an empty list when the service or adapter is missing or
            // Bluetooth is off. An empty list therefore means Bluetooth is on but nothing is
            // bonded.
            if (bluetoothManager == null)
            {
                return null;
            }

            if (bluetoothManager.Adapter == null)
            {
                return null;
            }

            if (!bluetoothManager.Adapter.IsEnabled)
            {
                return null;
            }

            List<iGsTextStreamSocket> Liste = new List<iGsTextStreamSocket>();
            foreach (var Gerät in bluetoothManager.Adapter.BondedDevices)
            {
                iGsTextStreamSocket G = new BTDevice (Gerät, LogFile);
                Liste.Add (G);
            }
            return Liste;

        }

        public async Task<iGsTextStreamSocket> PairDeviceAsync(string Bezeichnung, CancellationTokenSource cts)
        {
            var bluetoothManager = (BluetoothManager)MainActivity.Instanz.GetSystemService("bluetooth");
            if (bluetoothManager == null)
            {
                return null;
            }

            if (bluetoothManager.Adapter == null)
            {
                return null;
            }

            if (!bluetoothManager.Adapter.IsEnabled)
            {
                return null;
            }

            foreach (var Gerät in bluetoothManager.Adapter.BondedDevices)
            {
                // The name match is exact and case-sensitive. The first bonded device with that
                // name is returned, and no discovery starts.
                if (Gerät.Name == Bezeichnung)
                {
                    return new BTDevice (Gerät, LogFile);
                }
            }
            var receiver = new BlueToothDeviceBroadcastReciever(Bezeichnung);
            // One receiver is registered for three actions, and only ActionFound does any work in
            // it. The single UnregisterReceiver call below removes all three registrations.
            MainActivity.Instanz.RegisterReceiver(receiver, new IntentFilter (BluetoothDevice.ActionFound));
            MainActivity.Instanz.RegisterReceiver(receiver, new IntentFilter (BluetoothAdapter.ActionDiscoveryStarted));
            MainActivity.Instanz.RegisterReceiver(receiver, new IntentFilter (BluetoothAdapter.ActionDiscoveryFinished));

            bluetoothManager.Adapter.StartDiscovery();

            // The wait runs on a pool thread so the caller is not blocked. Without cancellation it
            // keeps looping until a matching device reaches the Bonded state.
            await Task.Run(() =>
            {
                while (!cts.IsCancellationRequested && !receiver.GefundenUndVerbunden())
                {
                    Thread.Sleep(1000);
                }
            });

            MainActivity.Instanz.UnregisterReceiver(receiver);
            // This is checked again because the loop also ends on cancellation. A device that was
            // found but is still bonding at that moment yields null.
            if (!receiver.GefundenUndVerbunden())
            {
                return null;
            }

            return new BTDevice (receiver.Gerät, LogFile);
        }

        /// <summary>
        /// Runs the same three checks as the other members and turns them into a bool: false when
        /// the service, the adapter or the enabled flag is missing.
        /// </summary>
        public bool IsEnabled()
        {
            var bluetoothManager = (BluetoothManager)MainActivity.Instanz.GetSystemService("bluetooth");
            if (bluetoothManager == null)
            {
                return false;
            }
            if (bluetoothManager.Adapter == null)
            {
                return false;
            }
            if (!bluetoothManager.Adapter.IsEnabled)
            {
                return false;
            }
            return true;
        }

        public void SetEnabled(bool Enable)
        {
            var bluetoothManager = (BluetoothManager)MainActivity.Instanz.GetSystemService("bluetooth");
            if (bluetoothManager == null)
            {
                return;
            }
            if (bluetoothManager.Adapter == null)
            {
                return;
            }
            // Unlike the other members, this does not check IsEnabled first, so the requested call
            // is made whatever the current state is.
            if (Enable)
            {
                bluetoothManager.Adapter.Enable();
            }
            else
            {
                bluetoothManager.Adapter.Disable();
            }


        }
    }
}
