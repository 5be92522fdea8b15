// Stand-in for the InTheHand.Net 3.x library, the members Program.cs calls, and for the Bluetooth radio:
// the file named by BT_DEVICES has a line "radio ADDRESS NAME" and one "ADDRESS METHOD PIN NAME" a device
// in range (PIN "-" for a just-works device); BT_DEVICES unset: no radio, no devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        ulong value;

        public static BluetoothAddress Parse(string s)
        {
            s = s.Replace(":", "");
            if (s.Length != 12) throw new FormatException(s);
            return new BluetoothAddress { value = ulong.Parse(s, System.Globalization.NumberStyles.HexNumber) };
        }

        public override string ToString() => value.ToString("X12");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public string DeviceName { get; set; }
        public BluetoothAddress DeviceAddress { get; set; }
    }

    public class BluetoothClient
    {
        internal static IEnumerable<(BluetoothDeviceInfo Info, string Method, string Pin)> InRange() =>
            BluetoothRadio.Read(false, 4).Select(d => (new BluetoothDeviceInfo { DeviceAddress = BluetoothAddress.Parse(d[0]), DeviceName = d[3] }, d[1], d[2]));

        /// <summary>
        /// This stub ignores the four flags and returns just the first max device lines. The
        /// library uses those flags to choose which devices are returned.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int max, bool authenticated, bool remembered, bool unknown, bool discoverableOnly) =>
            InRange().Take(max).Select(d => d.Info).ToArray();
    }
}

namespace InTheHand.Net.Bluetooth
{
    public enum RadioMode { Discoverable }

    public enum BluetoothAuthenticationMethod { Legacy, OutOfBand, NumericComparison, PasskeyNotification, Passkey }

    public class BluetoothRadio
    {
        public BluetoothAddress LocalAddress { get; set; }
        public string Name { get; set; }
        public RadioMode Mode { get; set; }

        // The radio's line, or the devices' lines, of the BT_DEVICES file, cut into at most n fields.
        internal static IEnumerable<string[]> Read(bool radio, int n)
        {
            string file = Environment.GetEnvironmentVariable("BT_DEVICES");
            return file == null ? new string[0][] : File.ReadLines(file).Where(l => l.Trim() != "" && l.StartsWith("radio ") == radio).Select(l => l.Split(' ', n));
        }

        public static BluetoothRadio PrimaryRadio =>
            Read(true, 3).Select(r => new BluetoothRadio { LocalAddress = BluetoothAddress.Parse(r[1]), Name = r[2] }).FirstOrDefault();
    }

    public class BluetoothWin32AuthenticationEventArgs : EventArgs
    {
        public BluetoothDeviceInfo Device { get; set; }
        public BluetoothAuthenticationMethod AuthenticationMethod { get; set; }
        public bool? JustWorksNumericComparison { get; set; }
        public string Pin { get; set; }
        public string NumberOrPasskeyAsString { get; set; }
        public bool Confirm { get; set; }
    }

    public class BluetoothWin32Authentication : IDisposable
    {
        internal static EventHandler<BluetoothWin32AuthenticationEventArgs> Handlers;
        readonly EventHandler<BluetoothWin32AuthenticationEventArgs> handler;

        public BluetoothWin32Authentication(EventHandler<BluetoothWin32AuthenticationEventArgs> handler) => Handlers += this.handler = handler;

        public void Dispose() => Handlers -= handler;
    }

    public static class BluetoothSecurity
    {
        /// <summary>
        /// Here a pairing is only recorded in this in-memory set, which is lost when the process
        /// ends. The library pairs through the operating system.
        /// </summary>
        static readonly HashSet<string> paired = new HashSet<string>();

        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            var d = BluetoothClient.InRange().FirstOrDefault(x => x.Info.DeviceAddress.ToString() == device.ToString());
            if (d.Info == null) return false;
            var e = new BluetoothWin32AuthenticationEventArgs { Device = d.Info, AuthenticationMethod = Enum.Parse<BluetoothAuthenticationMethod>(d.Method), JustWorksNumericComparison = d.Pin == "-" };
            bool numeric = e.AuthenticationMethod == BluetoothAuthenticationMethod.NumericComparison;
            if (numeric) e.NumberOrPasskeyAsString = d.Pin;
            BluetoothWin32Authentication.Handlers?.Invoke(null, e);
            bool ok = numeric ? e.Confirm : (e.Pin ?? pin) == d.Pin;
            if (ok) paired.Add(device.ToString());
            return ok;
        }

        public static bool RemoveDevice(BluetoothAddress device) => paired.Remove(device.ToString());
    }
}
