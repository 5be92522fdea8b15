/*
 * A command-line Bluetooth tool: Main reads the first argument and scans for nearby devices,
 * prints the local radio's address and name, or makes the radio discoverable and pairs with a
 * given address and PIN. While pairing runs, handleAuthRequests receives the system's
 * authentication requests. It passes legacy requests on to Win32AuthCallbackHandler, which may set
 * a fixed PIN chosen by address prefix.
 */
using System;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;


namespace btutil
{
    class BTUtil
    {
        static void Win32AuthCallbackHandler(object sender,   BluetoothWin32AuthenticationEventArgs e)
        {
            string address = e.Device.DeviceAddress.ToString();

            Console.WriteLine("Ricevuta richiesta di autenticazione da: " + address);

            // Only the first eight characters of the address text are compared. If no prefix
            // matches, e.Pin is left as it was.
            if (address.Substring(0, 8).Equals("0099880D") || address.Substring(0, 8).Equals("0099880E"))
                e.Pin = "5276";

            if (address.Substring(0, 8).Equals("00997788"))
                e.Pin = "ásdfghjkl";

        }

        /// <summary>
        /// Each case only writes to the console, except Legacy, which may set a PIN, and
        /// NumericComparison, which sets Confirm.
        /// </summary>
        private static void handleAuthRequests(object sender, BluetoothWin32AuthenticationEventArgs e)
        {
            switch (e.AuthenticationMethod)
            {
                case BluetoothAuthenticationMethod.Legacy:
                    Console.WriteLine("Legacy Authentication");
                    Win32AuthCallbackHandler(sender, e);
                    break;

                case BluetoothAuthenticationMethod.OutOfBand:
                    Console.WriteLine("Out of Band Authentication");
                    break;

                case BluetoothAuthenticationMethod.NumericComparison:
                    // Both branches set Confirm to true, so every numeric comparison is accepted;
                    // the branches differ only in what they print.
                    if (e.JustWorksNumericComparison == true)
                    {
                        Console.WriteLine("Just Works Numeric Comparison");
                        e.Confirm = true;
                    }
                    else
                    {
                        Console.WriteLine("Show User Numeric Comparison: " + e.NumberOrPasskeyAsString);
                        e.Confirm = true;
                    }
                    break;

                case BluetoothAuthenticationMethod.PasskeyNotification:
                    Console.WriteLine("Passkey Notification");
                    break;

                case BluetoothAuthenticationMethod.Passkey:
                    Console.WriteLine("Passkey");
                    break;

                default:
                    Console.WriteLine("Event handled in some unknown way");
                    break;
            }
        }

        static void ScanDevice()
        {
            var cli = new BluetoothClient();
            // The first argument limits discovery to at most eight devices.
            var devices = cli.DiscoverDevices(8, false, true, true, true);
            foreach (BluetoothDeviceInfo d in devices)
            {
                Console.WriteLine(d.DeviceName + " - " + d.DeviceAddress.ToString());
            }
        }

        static void Active() {
            // With no primary radio, the null-conditional assignment does nothing.
            BluetoothRadio.PrimaryRadio?.Mode = RadioMode.Discoverable;
        }

        static void InfoLocalDevice() {
            BluetoothRadio radio = BluetoothRadio.PrimaryRadio;
            if (radio != null)
            {
                Console.WriteLine("Local device: " + radio.LocalAddress);
                Console.WriteLine("Local device name: " + radio.Name);
            }
        }

        static void PairDevice(BluetoothAddress address, string pin) {
            // The callback is registered only while this using block runs, so it covers both pair
            // attempts.
            using (BluetoothWin32Authentication auth = new BluetoothWin32Authentication(handleAuthRequests))
            {
                bool bPaired = false;

                // Step 1 - Authenticate the device
                bPaired = BluetoothSecurity.PairRequest(address, pin);

                // Step 2 - If Authentication has failed, you can also try Unpairing and the Pairing again
                if (!bPaired)
                {
                    // Removing the device first clears any earlier pairing record, so the second
                    // request starts afresh.
                    BluetoothSecurity.RemoveDevice(address);
                    bPaired = BluetoothSecurity.PairRequest(address, pin);
                }
                Console.WriteLine("Device Accoppiato: " + bPaired.ToString());
            }
        }

        static void Main(string[] args)
        {
            // Each command is tested separately, and an unrecognised first argument does nothing.
            if (args.Length != 0)
            {
                if (args[0] == "scan") {
                    ScanDevice();
                }                
                if (args[0] == "pair") {
                    // Pairing needs both an address (args[1]) and a PIN (args[2]). Parse throws if
                    // the address text is not valid.
                    if(args.Length >= 3)
                    {
                        Active();
                        PairDevice(BluetoothAddress.Parse(args[1]), args[2]);
                        
                    } else
                    {
                        Console.WriteLine("No valid argument");
                    }
                }
                if (args[0] == "info")
                {
                    InfoLocalDevice();
                }
            }
        }
    }
}
