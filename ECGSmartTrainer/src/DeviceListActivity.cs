/*
 * Filters the adapter's bonded devices with ECGDevice.IsSupportedDevice on their Bluetooth name,
 * shows each as a "name, newline, address" row, and on a tap returns the device at the tapped
 * position. The device list and the rows are built from the same sequence, so a row's position is
 * also the device's index.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Lists the paired recorders the app supports and returns the chosen one to the caller:
    /// extras device_name and device_system_name (the Bluetooth name), device_address, and
    /// device_model and device_serial as ECGDevice.GetDeviceDisplayName splits the name.
    /// </summary>
    [Activity(Label = "DeviceListActivity")]
    public class DeviceListActivity : Activity
    {
        private List<BluetoothDevice> devices;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_device_list);
            // Canceled is set before anything else, so leaving with Back or without tapping a row
            // returns Canceled with no data; only a tap replaces it with Ok.
            SetResult(Result.Canceled);

            // Kept in a field in the same order as the adapter's strings, because the click
            // handler maps e.Position straight back to a device.
            devices = BluetoothAdapter.DefaultAdapter.BondedDevices
                .Where(d => ECGDevice.IsSupportedDevice(d.Name))
                .ToList();

            ListView pairedDevices = FindViewById<ListView>(Resource.Id.paired_devices);
            pairedDevices.Adapter = new ArrayAdapter<string>(this, Resource.Layout.device_list_item,
                devices.Select(d => d.Name + "\n" + d.Address).ToList());
            pairedDevices.ItemClick += PairedDevices_ItemClick;
        }

        private void PairedDevices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            BluetoothDevice device = devices[e.Position];
            // The model and serial come from the device name through
            // ECGDevice.GetDeviceDisplayName, not from a separate Bluetooth query.
            var (model, serial) = ECGDevice.GetDeviceDisplayName(Resources, device.Name);

            Intent intent = new Intent();
            intent.PutExtra("device_name", device.Name);
            intent.PutExtra("device_system_name", device.Name);
            intent.PutExtra("device_address", device.Address);
            intent.PutExtra("device_model", model);
            intent.PutExtra("device_serial", serial);
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
