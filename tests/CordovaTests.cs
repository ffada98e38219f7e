/*
 * Each test drives a plug-in through the shared Host as the Cordova host would, passing a service,
 * an action and a JSON argument array. It then checks one of three things: the PluginResult the
 * host collected, the script the host evaluated in the page, or the phone state the plug-in
 * changed, such as settings, popups, the push channel or the application bar. Call tells "no
 * answer yet" apart from an answer by counting results, and ReportPosition feeds the geolocator a
 * position of chosen latitude and age. Tests that change shared state put it back afterwards, in a
 * finally block or a closing call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using Cordova.Extension.Commands;
using CordovaHost;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using WPCordovaClassLib.Cordova;
using Windows.Devices.Geolocation;
using Xunit;

namespace Tests
{
    // The plug-in commands, called as the Cordova host calls them, through the host example.
    // The tests of this class run one after another: the phone's state is shared.
    public class CordovaTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test starts with a fresh
        /// Host, while static phone state such as settings and channels carries over.
        /// </summary>
        private readonly Host host = new Host();

        /// <summary>
        /// Compares the result count before and after the call, so null means the plug-in answered
        /// nothing synchronously. With 3 results before and 4 after, it returns the fourth; with 3
        /// after, it returns null.
        /// </summary>
        private PluginResult Call(string service, string action, string arguments)
        {
            int before = host.Results.Count;
            host.Call(service, action, arguments);
            return host.Results.Count > before ? host.Results.Last() : null;
        }

        private static void ReportPosition(double latitude, TimeSpan age)
        {
            // The timestamp is moved back by age, so the plug-in sees a position that many seconds
            // old; longitude and accuracy stay fixed.
            Geolocator.ReportPosition(new Geocoordinate { Timestamp = DateTimeOffset.Now - age, Latitude = latitude, Longitude = 34.8, Accuracy = 10 });
        }

        [Fact]
        public void InitializerStoresEachElementOfFenmetoXmlAsASetting()
        {
            // The setting holds the XElement itself rather than its text, so the child serviceName
            // is read straight from it.
            var pushSender = (XElement)IsolatedStorageSettings.ApplicationSettings["wl.pushSender"];
            Assert.Equal("BackEndPushService", pushSender.Element("serviceName").Value);
            Assert.True(IsolatedStorageSettings.ApplicationSettings.Contains("wl.allowedDomainsForRemoteImages"));
        }

        [Fact]
        public void PushSubscribesABoundChannelAndItsNotificationsReachThePage()
        {
            PluginResult subscribed = Call("Push", "subscribe", "[]");
            HttpNotificationChannel channel = HttpNotificationChannel.Find("WLPushChannel");
            Assert.Equal(PluginResult.Status.OK, subscribed.Result);
            // The subscribe answer is the channel URI as a JSON string, hence the surrounding
            // quotes.
            Assert.Equal("\"" + channel.ChannelUri + "\"", subscribed.Message);
            Assert.Equal("BackEndPushService", channel.ServiceName);
            Assert.Equal(new[] { new Uri("http://127.0.0.1/") }, channel.ShellTileDomains);
            Assert.True(channel.IsShellToastBound);

            channel.ReceiveRaw("{\"a\":1}");
            // A raw payload is handed to the page inside JSON.parse, so its own quotes are escaped
            // once for the string literal.
            Assert.Equal("script eval: WL.Client.Push.__onmessage('{}',JSON.parse(\"{\\\"a\\\":1}\"))", host.Scripts.Last());
            channel.ReceiveToast(new Dictionary<string, string> { { "wp:Text1", "Hi \"you\"" } });
            // For a toast, the wp: prefix is dropped from the key, and the value's quotes are
            // escaped twice: once in the JSON object text and again in the string given to
            // JSON.parse.
            Assert.Equal("script eval: WL.Client.Push.__onmessage('{}',JSON.parse(\"{\\\"Text1\\\": \\\"Hi \\\\\\\"you\\\\\\\"\\\"}\"))", host.Scripts.Last());

            // On the app's next start the channel is found, and its URI returned at once.
            var nextStart = new Host();
            // A second Host stands in for the next start: Find returns the existing channel, so
            // subscribe answers with its URI, and Single checks there is exactly one answer.
            nextStart.Call("Push", "subscribe", "[]");
            Assert.Equal(subscribed.Message, nextStart.Results.Single().Message);
            Assert.Same(channel, HttpNotificationChannel.Find("WLPushChannel"));

            // Without a push sender setting, the new channel is bound to no service.
            channel.Close();
            // Closing the channel forces the next subscribe to create a new one, and removing the
            // setting leaves that new channel with no service to bind.
            IsolatedStorageSettings.ApplicationSettings.Remove("wl.pushSender");
            try
            {
                Assert.Equal(PluginResult.Status.OK, Call("Push", "subscribe", "[]").Result);
                Assert.Null(HttpNotificationChannel.Find("WLPushChannel").ServiceName);
            }
            finally
            {
                // Constructing the initializer writes the settings again, so later tests still
                // find wl.pushSender.
                new WPNativeLib.Initializer();
            }
        }

        [Fact]
        public void ApplicationBarKeepsItsButtonsAndState()
        {
            // The bar is read only after init, which is what gives the page an application bar.
            Call("WLApplicationBar", "init", "[\"skin\"]");
            IApplicationBar bar = host.Page.ApplicationBar;
            Call("WLApplicationBar", "addItem", "[\"keep1\",\"Refresh\",\"refresh.png\",\"true\"]");
            Call("WLApplicationBar", "addItem", "[\"keep2\",\"Stop\",\"/stop.png\",\"false\"]");
            var refresh = (ApplicationBarIconButton)bar.Buttons[0];
            // Icon names are placed under /applicationBar/, with or without a leading slash:
            // refresh.png gives /applicationBar/refresh.png and /reload.png gives
            // /applicationBar/reload.png.
            Assert.Equal(new Uri("/applicationBar/refresh.png", UriKind.Relative), refresh.IconUri);

            Call("WLApplicationBar", "updateItem", "[\"keep1\",\"Reload\",\"/reload.png\",\"true\"]");
            // updateItem changes the same button object in place, since the reference taken before
            // the update sees the new text.
            Assert.Equal("Reload", refresh.Text);
            Assert.Equal(new Uri("/applicationBar/reload.png", UriKind.Relative), refresh.IconUri);

            Call("WLApplicationBar", "setEnabled", "[\"false\"]");
            // State answers come back as quoted JSON strings rather than booleans.
            Assert.Equal("\"false\"", Call("WLApplicationBar", "isEnabled", "[]").Message);
            Assert.False(refresh.IsEnabled);
            Call("WLApplicationBar", "setEnabled", "[\"true\"]");
            Assert.True(refresh.IsEnabled);
            // Enabling the bar restores each button to its own flag: keep2 was added with "false"
            // and stays disabled.
            Assert.False(((ApplicationBarIconButton)bar.Buttons[1]).IsEnabled);

            Call("WLApplicationBar", "setVisible", "[\"false\"]");
            Assert.Equal("\"false\"", Call("WLApplicationBar", "isVisible", "[]").Message);
            Call("WLApplicationBar", "setOpacity", "[\"0.5\"]");
            // The opacity argument is a string and is parsed to the double 0.5.
            Assert.Equal(0.5, bar.Opacity);

            Call("WLApplicationBar", "removeItem", "[\"keep1\"]");
            Assert.Equal(new[] { "Stop" }, bar.Buttons.Cast<ApplicationBarIconButton>().Select(b => b.Text));
            Call("WLApplicationBar", "removeItems", "[]");
            Assert.Empty(bar.Buttons);
        }

        [Fact]
        public void ApplicationBarButtonTapRunsItsCallbackInThePage()
        {
            Call("WLApplicationBar", "addItem", "[\"tap'1\",\"Search\",\"search.png\",\"true\"]");
            host.Tap("Search");
            Assert.Equal("script eval: WL.OptionsMenu.getItem('tap\\u00271')._invokeCallback()", host.Scripts.Last());
            // Clears the bar so the shared page holds no leftover buttons.
            Call("WLApplicationBar", "removeItems", "[]");
        }

        [Fact]
        public void BusyIndicatorShowsAndHidesItsPopup()
        {
            Call("WLBusyIndicator", "show", "[]");
            // The busy indicator is recognised as an open popup whose child is a ProgressBar.
            Assert.Contains(VisualTreeHelper.GetOpenPopups(), popup => popup.Child is ProgressBar);
            Call("WLBusyIndicator", "hide", "[]");
            Assert.DoesNotContain(VisualTreeHelper.GetOpenPopups(), popup => popup.Child is ProgressBar);
        }

        [Fact]
        public void CustomDialogAnswersTheIndexOfTheTappedButton()
        {
            // The third argument is itself a JSON array text of label:value entries, escaped
            // inside the outer array.
            Call("WLCustomDialog", "showDialog", "[\"Delete it?\",\"Confirm\",\"[\\\"Yes:1\\\",\\\"No:2\\\"]\"]");
            // Excludes any busy-indicator popup and expects exactly one dialog.
            Popup dialog = VisualTreeHelper.GetOpenPopups().Single(popup => !(popup.Child is ProgressBar));
            // The dialog is laid out as three stacked panels: title, scrolling message and
            // buttons.
            var panels = ((StackPanel)dialog.Child).Children.Cast<StackPanel>().ToList();
            Assert.Equal("Confirm", ((TextBlock)panels[0].Children[0]).Text);
            Assert.Equal("Delete it?", ((TextBlock)((ScrollViewer)panels[1].Children[0]).Content).Text);
            Assert.Equal(new object[] { "Yes", "No" }, ((Panel)panels[2].Children[0]).Children.Cast<Button>().Select(b => b.Content));

            host.Tap("No");
            // Tapping No answers "1", its zero-based position among the buttons, not the 2 that
            // follows its colon.
            Assert.Equal("1", host.Results.Last().Message);
            Assert.False(dialog.IsOpen);
        }

        [Fact]
        public void CustomDialogWithoutThreeArgumentsWritesToStandardError()
        {
            TextWriter error = Console.Error;
            var written = new StringWriter();
            // Standard error is redirected to capture the message, and the finally block restores
            // it for later tests.
            Console.SetError(written);
            try
            {
                // With only two arguments the call answers nothing and opens no popup.
                Assert.Null(Call("WLCustomDialog", "showDialog", "[\"Delete it?\",\"Confirm\"]"));
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Contains("Dialog should have 3", written.ToString());
            Assert.Empty(VisualTreeHelper.GetOpenPopups());
        }

        [Fact]
        public void ExitEndsTheApp()
        {
            bool ended = false;
            EventHandler onExit = (sender, e) => ended = true;
            Application.Current.Exit += onExit;
            Call("WLExit", "exit", "[]");
            // The handler is detached right after the call so it does not outlive the test.
            Application.Current.Exit -= onExit;
            Assert.True(ended);
        }

        [Fact]
        public void GetLocationAnswersOnlyAFreshEnoughFix()
        {
            ReportPosition(31.5, TimeSpan.FromSeconds(200));
            // Under these options a position 200 seconds old gets no answer, while the one
            // reported next, 5 seconds old, is answered.
            Assert.Null(Call("WLGeolocationPlugin", "getLocation", "[null,\"false\",\"100\",null,null]"));

            ReportPosition(32.25, TimeSpan.FromSeconds(5));
            PluginResult location = Call("WLGeolocationPlugin", "getLocation", "[null,\"true\",\"100\",\"12.7\",null]");
            Assert.Contains("\\\"latitude\\\": 32.25", location.Message);
            // A single request does not keep its callback open.
            Assert.False(location.KeepCallback);
        }

        [Fact]
        public void WatchSendsEachPositionToItsCallbackUntilRemoved()
        {
            // The first argument is the id that removeRequest later names.
            Call("WLGeolocationPlugin", "addWatch", "[\"watch\",null,null,null,null,null]");
            ReportPosition(40.5, TimeSpan.Zero);
            PluginResult position = host.Results.Last();
            Assert.Contains("\\\"latitude\\\": 40.5", position.Message);
            // Each position of a watch keeps the callback open for the next one.
            Assert.True(position.KeepCallback);

            Call("WLGeolocationPlugin", "removeRequest", "[\"watch\"]");
            PluginResult final = host.Results.Last();
            Assert.Equal(position.CallbackId, final.CallbackId);
            Assert.Equal("\"\"", final.Message);
            // Removing the watch sends a last empty-string answer on the same callback and closes
            // it.
            Assert.False(final.KeepCallback);
            int count = host.Results.Count;
            ReportPosition(41, TimeSpan.Zero);
            // After removal, further positions add no results.
            Assert.Equal(count, host.Results.Count);
        }

        [Fact]
        public void NativePageIsShownOnceAndAnswersWhenClosed()
        {
            Assert.Equal("\"ClassName cannot be null\"", Call("WLNativePage", "show", "[null]").Message);
            // A valid page answers nothing while it is shown; it is added as the second child of
            // LayoutRoot, and its data is kept in WLNativePage.Data.
            Assert.Null(Call("WLNativePage", "show", "[\"CordovaHost.CordovaHost.NativePage\",\"first\"]"));
            Assert.IsType<NativePage>(host.LayoutRoot.Children[1]);
            Assert.Equal("first", WLNativePage.Data);
            // Showing a page while one is already shown is answered with ERROR.
            Assert.Equal(PluginResult.Status.ERROR, Call("WLNativePage", "show", "[\"CordovaHost.CordovaHost.NativePage\",\"first\"]").Result);

            host.Tap("Back");
            Assert.Single(host.LayoutRoot.Children);
            // Back removes the page and only then answers, with text that includes the data it was
            // given.
            Assert.Equal("\"back with first\"", host.Results.Last().Message);
        }

        [Fact]
        public void OpenUrlShowsThePhonesBrowser()
        {
            Assert.Equal(PluginResult.Status.OK, Call("WLOpenURL", "open", "[\"http://localhost/page\"]").Result);
            // The task records the URI it was shown, which is what the test reads back.
            Assert.Equal(new Uri("http://localhost/page"), WebBrowserTask.LastShownUri);
        }

        [Fact]
        public void AcquireWifiAnswersTheConnectedNetwork()
        {
            DeviceNetworkInformation.IsWiFiEnabled = false;
            PluginResult off = Call("WifiPlugin", "acquireWifi", "[]");
            // With Wi-Fi off the answer is ERROR with the unquoted message 1.
            Assert.Equal((PluginResult.Status.ERROR, "1"), (off.Result, off.Message));

            DeviceNetworkInformation.IsWiFiEnabled = true;
            NetworkInterfaceList.DeviceInterfaces.Clear();
            // With no interfaces the list is still answered, as the JSON string "[]".
            Assert.Equal("\"[]\"", Call("WifiPlugin", "acquireWifi", "[]").Message);

            NetworkInterfaceList.DeviceInterfaces.Add(new NetworkInterfaceInfo { InterfaceName = "HomeNet", InterfaceType = NetworkInterfaceType.Wireless80211, InterfaceState = ConnectState.Connected });
            // A connected wireless interface is reported with its name as the SSID.
            Assert.Contains("\\\"SSID\\\": \\\"HomeNet\\\"", Call("WifiPlugin", "acquireWifi", "[]").Message);
        }
    }
}
