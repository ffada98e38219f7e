using System.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;

namespace Cordova.Extension.Commands
{
    internal class WifiPlugin : BaseCommand
    {
        public void acquireWifi(string options)
        {
            if (!DeviceNetworkInformation.IsWiFiEnabled)
            {
                // An error code of 1 means Wi-Fi is off. An empty list means Wi-Fi is on but no
                // network is connected.
                this.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, 1));
                return;
            }
            // As it is not possible to scan for networks in Windows Phone
            // (READ: What's not supported by Windows Phone?
            //  https://msdn.microsoft.com/en-us/library/windows/apps/jj206947(v=vs.105).aspx)
            // Return current network to the caller, if any
            var ssid = GetCurrentSsid();
            if (ssid == null)
            {
                this.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, "[]"));
                return;
            }

            // Strength is always 100 and connected is always true. The SSID is the wireless
            // interface's name, with its backslashes and quotes escaped for JSON.
            this.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, string.Format("[{{\"SSID\": \"{0}\", \"strength\": 100, \"connected\": true}}]", ssid.Replace("\\", "\\\\").Replace("\"", "\\\""))));
        }

        private static string GetCurrentSsid()
        {
            // The result is null when no wireless interface is connected. SingleOrDefault throws
            // if more than one is connected.
            return new NetworkInterfaceList()
                .Where(
                    network =>
                        network.InterfaceType == NetworkInterfaceType.Wireless80211
                        && network.InterfaceState == ConnectState.Connected
                )
                .Select(x => x.InterfaceName)
                .SingleOrDefault();
        }
    }
}
