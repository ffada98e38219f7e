// Stand-in for the Windows Phone 8 platform: Microsoft.Phone (page, application bar, browser and
// browser task, push channel, network and device information) and the app's settings store.
// What the user, the push service or the device does is one public member each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    using Microsoft.Phone.Shell;

    public class PhoneApplicationFrame : UserControl
    {
    }

    public class PhoneApplicationPage : UserControl
    {
        public IApplicationBar ApplicationBar { get; set; }
    }

    public class WebBrowser : System.Windows.FrameworkElement
    {
        // Each script that the app runs in the page, for a host to see.
        public event Action<string, string[]> ScriptInvoked;

        public object InvokeScript(string scriptName, params string[] args)
        {
            // The script is not run; the stub only raises ScriptInvoked and returns null. A real
            // WebBrowser runs the script in the loaded page and returns its result.
            ScriptInvoked?.Invoke(scriptName, args);
            return null;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        IList Buttons { get; }
        bool IsVisible { get; set; }
        double Opacity { get; set; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new ArrayList();
        public bool IsVisible { get; set; } = true;
        public double Opacity { get; set; } = 1;
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public Uri IconUri { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        // The user taps the button; a disabled button takes no tap.
        public void Tap()
        {
            if (IsEnabled)
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        // The last URL that the phone's browser was shown.
        public static Uri LastShownUri { get; private set; }

        public void Show()
        {
            LastShownUri = Uri;
            Console.WriteLine("Browser shows " + Uri);
        }
    }
}

namespace Microsoft.Phone.Notification
{
    public class HttpNotificationChannel
    {
        private static readonly Dictionary<string, HttpNotificationChannel> opened = new Dictionary<string, HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName) : this(channelName, null)
        {
        }

        public HttpNotificationChannel(string channelName, string serviceName)
        {
            ChannelName = channelName;
            ServiceName = serviceName;
        }

        public string ChannelName { get; private set; }
        public string ServiceName { get; private set; }
        public Uri ChannelUri { get; private set; }
        public Collection<Uri> ShellTileDomains { get; private set; }
        public bool IsShellToastBound { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;
        public event EventHandler<HttpNotificationEventArgs> HttpNotificationReceived;
        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;

        public static HttpNotificationChannel Find(string channelName)
        {
            HttpNotificationChannel channel;
            opened.TryGetValue(channelName, out channel);
            return channel;
        }

        // The push service gives the opened channel its URI.
        public void Open()
        {
            opened[ChannelName] = this;
            // The URI is made at once on localhost, and ChannelUriUpdated is raised inside Open.
            // On a phone the push service sends the URI later.
            ChannelUri = new Uri("http://localhost/push/" + (ServiceName ?? ChannelName) + "/" + Guid.NewGuid().ToString("N"));
            ChannelUriUpdated?.Invoke(this, new NotificationChannelUriEventArgs { ChannelUri = ChannelUri });
        }

        // The app closes the channel; it is found no more.
        public void Close()
        {
            opened.Remove(ChannelName);
        }

        public void BindToShellTile(Collection<Uri> baseUri)
        {
            // The domains are only recorded here, whereas a real channel registers tile binding
            // with the shell.
            ShellTileDomains = baseUri;
        }

        public void BindToShellToast()
        {
            IsShellToastBound = true;
        }

        // A raw notification arrives on the channel.
        public void ReceiveRaw(string body)
        {
            var notification = new HttpNotification { Body = new MemoryStream(Encoding.UTF8.GetBytes(body)) };
            HttpNotificationReceived?.Invoke(this, new HttpNotificationEventArgs { Notification = notification });
        }

        // A toast arrives on the channel while the app runs.
        public void ReceiveToast(IDictionary<string, string> fields)
        {
            ShellToastNotificationReceived?.Invoke(this, new NotificationEventArgs { Collection = fields });
        }
    }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        public Uri ChannelUri { get; set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class HttpNotification
    {
        public Stream Body { get; set; }
    }

    public class HttpNotificationEventArgs : EventArgs
    {
        public HttpNotification Notification { get; set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public IDictionary<string, string> Collection { get; set; }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        // The user turns Wi-Fi on or off.
        public static bool IsWiFiEnabled { get; set; }
    }

    public enum NetworkInterfaceType { Wireless80211, Ethernet }
    public enum ConnectState { Connected, Disconnected }

    public class NetworkInterfaceInfo
    {
        public string InterfaceName { get; set; }
        public NetworkInterfaceType InterfaceType { get; set; }
        public ConnectState InterfaceState { get; set; }
    }

    public class NetworkInterfaceList : IEnumerable<NetworkInterfaceInfo>
    {
        // The device's network interfaces, as the network and the user leave them.
        public static List<NetworkInterfaceInfo> DeviceInterfaces { get; } = new List<NetworkInterfaceInfo>();

        public IEnumerator<NetworkInterfaceInfo> GetEnumerator()
        {
            return ((IEnumerable<NetworkInterfaceInfo>)DeviceInterfaces.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        /// <summary>
        /// These names are fixed, while the real DeviceStatus reports the phone's maker and model.
        /// </summary>
        public static string DeviceManufacturer { get { return "BackEnd"; } }
        public static string DeviceName { get { return "Phone stand-in"; } }
    }

    public static class DeviceExtendedProperties
    {
        // One device a run: its id is made when the app starts.
        private static readonly byte[] deviceUniqueId = RandomNumberGenerator.GetBytes(20);

        public static object GetValue(string propertyName)
        {
            return propertyName == "DeviceUniqueId" ? deviceUniqueId : null;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        /// <summary>
        /// Settings live only in memory for the process, and there is no Save. The real store keeps
        /// them in isolated storage across runs.
        /// </summary>
        private readonly Dictionary<string, object> settings = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();

        public object this[string key]
        {
            get { return settings[key]; }
            set { settings[key] = value; }
        }

        public bool Contains(string key)
        {
            return settings.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            settings.Add(key, value);
        }

        public bool Remove(string key)
        {
            return settings.Remove(key);
        }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}
