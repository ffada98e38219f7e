// The Cordova host example: reads lines "<Service> <action> <JSON array>" and calls the plug-in
// commands; other lines act as the user, the network or the device:
//   tap <label> | push raw <body> | push toast <JSON object> | gps <latitude> <longitude>
//   wifi off | wifi on [<connected SSID>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Windows;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Notification;
using Windows.Devices.Geolocation;

namespace CordovaHost
{
    public static class Program
    {
        public static void Main()
        {
            // Application.Current is read right after the host is made, so the Exit handler
            // attaches to whatever Application exists at that point.
            Host host = new Host();
            Application.Current.Exit += (sender, e) =>
            {
                Console.WriteLine("The app ends.");
                // The read loop would otherwise keep waiting on the console after the app has
                // ended, so the handler ends the process itself.
                Environment.Exit(0);
            };
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The line is split into at most three words, so the third keeps the rest with its
                // spaces: "Sample echo [1, 2]" gives "Sample", "echo" and "[1, 2]". Repeated
                // spaces between the first words are dropped.
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    Run(host, words, line.Trim());
                }
                catch (Exception e)
                {
                    // A wrapped exception prints its cause. Any failing line prints only its
                    // message and the loop goes on, whether a word is missing
                    // (IndexOutOfRangeException) or a number or JSON is bad.
                    Console.Error.WriteLine((e.InnerException ?? e).Message);
                }
            }
        }

        private static void Run(Host host, string[] words, string line)
        {
            // A blank line has no words and falls to the empty case.
            switch (words.Length == 0 ? "" : words[0])
            {
                case "":
                    break;
                case "tap":
                    // Everything after "tap " is the label, spaces included. A bare "tap" is three
                    // characters long, so Substring(4) throws and Main prints the error.
                    host.Tap(line.Substring(4));
                    break;
                // Find gives null until the app has opened "WLPushChannel", and pushing before
                // then fails with a NullReferenceException.
                case "push" when words[1] == "raw":
                    HttpNotificationChannel.Find("WLPushChannel").ReceiveRaw(words[2]);
                    break;
                case "push":
                    // Any second word other than raw is taken as a toast, whose third word must be
                    // a JSON object of string values.
                    HttpNotificationChannel.Find("WLPushChannel").ReceiveToast(JsonSerializer.Deserialize<Dictionary<string, string>>(words[2]));
                    break;
                case "gps":
                    // InvariantCulture makes "47.5" parse with a dot in any locale.
                    Geolocator.ReportPosition(new Geocoordinate
                    {
                        Timestamp = DateTimeOffset.Now,
                        Latitude = double.Parse(words[1], CultureInfo.InvariantCulture),
                        Longitude = double.Parse(words[2], CultureInfo.InvariantCulture),
                        Accuracy = 10
                    });
                    break;
                case "wifi":
                    // Any word but "on" turns Wi-Fi off. The interfaces are cleared on each line,
                    // so "wifi on" without an SSID leaves Wi-Fi on with no connected interface.
                    DeviceNetworkInformation.IsWiFiEnabled = words[1] == "on";
                    NetworkInterfaceList.DeviceInterfaces.Clear();
                    if (words.Length > 2)
                    {
                        NetworkInterfaceList.DeviceInterfaces.Add(new NetworkInterfaceInfo { InterfaceName = words[2], InterfaceType = NetworkInterfaceType.Wireless80211, InterfaceState = ConnectState.Connected });
                    }
                    break;
                default:
                    // Any other first word is a service name; a missing array becomes "[]", and a
                    // service with no action throws.
                    host.Call(words[0], words[1], words.Length > 2 ? words[2] : "[]");
                    break;
            }
        }
    }
}
