namespace Cordova.Extension.Commands
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Text;
    using System.Xml.Linq;
    using Microsoft.Phone.Notification;
    using WPCordovaClassLib.Cordova;
    using WPCordovaClassLib.Cordova.Commands;
    using WPCordovaClassLib.Cordova.JSON;

    /// <summary>
    /// Implements the Push plugin interface on the client for Windows Phone 8 (Silverlight).
    /// </summary>
    public class Push : BaseCommand
    {
        private const string CHANNEL_NAME = "WLPushChannel";
        private const string WL_CLIENT_PUSH_ONMESSAGE = "WL.Client.Push.__onmessage";
        private const string TYPE_RAW = "raw";
        private const string TYPE_TOAST = "toast";
        private const string PUSH_SENDER = "wl.pushSender";
        private const string SERVICE_NAME = "serviceName";

        private HttpNotificationChannel pushChannel;

        /// <summary>
        /// Constructor.
        /// Creates a new instance of the <see cref="Push" /> class.
        /// </summary>
        public Push()
            : base()
        {
        }

        // Creates a new push channel, bound to the push sender's service name when one is configured.
        private HttpNotificationChannel createHttpNotificationChannel()
        {
            string serviceName = null;
            HttpNotificationChannel channel = null;
            // A stored push sender must be an XElement, because the cast below throws on any
            // other type; with none stored, the channel gets no service name.
            object pushSender = IsolatedStorageSettings.ApplicationSettings.Contains(PUSH_SENDER) ? IsolatedStorageSettings.ApplicationSettings[PUSH_SENDER] : null;
            if (pushSender != null)
            {
                XElement pushSenderElement = (XElement)pushSender;
                XElement serviceNameElement = pushSenderElement.Element(XName.Get(SERVICE_NAME));
                if (serviceNameElement != null)
                {
                    serviceName = serviceNameElement.Value;
                }
            }

            // With no service name, the channel is created by name only.
            if (string.IsNullOrEmpty(serviceName))
            {
                channel = new HttpNotificationChannel(CHANNEL_NAME);
            }
            else
            {
                channel = new HttpNotificationChannel(CHANNEL_NAME, serviceName);
            }
            return channel;
        }

        /// <summary>
        /// Subscribing for push notifications.
        /// <remarks>
        /// This is the first method that have to be invoked (at least once),
        /// before tag subscription or device registration.
        /// </remarks>
        /// </summary>
        /// <param name="options">No options.</param>
        public void subscribe(string options)
        {
            JsonHelper.Deserialize<string[]>(options);

            try
            {
                // Obtain the push channel by name
                pushChannel = HttpNotificationChannel.Find(CHANNEL_NAME);
                // No channels were found, create new one
                if (pushChannel == null)
                {
                    pushChannel = createHttpNotificationChannel();
                    // Handlers are attached before Open, so the first ChannelUriUpdated is not
                    // missed. A new channel's URI reaches the caller only through that event.
                    registerPushChannelToEvents();

                    // Handle WP8 MPNS binding
                    pushChannel.Open();

                    // Handle WP8 push channel binding to toast and tile events
                    try
                    {
                        // A tile binding failure is only logged, so toast binding and the
                        // subscription still go ahead.
                        BindToShellTile();
                    }
                    catch (Exception e)
                    {
                        Debugger.Log(0, null, "Problem occurred while trying to bind shell tile.  " + e.Message);
                    }

                    pushChannel.BindToShellToast();
                }
                else
                {
                    // The channel was already open, so just register for all the events.
                    this.registerPushChannelToEvents();

                    // An existing channel already has its URI, so it is returned right away
                    // instead of waiting for an update event.
                    this.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, pushChannel.ChannelUri));
                }
            }
            catch (Exception ex)
            {
                Debugger.Log(0, null, "Problem occurred while trying to open push channel: " + ex.Message);
                this.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, ex.Message));
            }
        }

        // Registers for all the events of the given push channel, once: a handler that this
        // command registered before is removed first.
        private void registerPushChannelToEvents()
        {
            pushChannel.ChannelUriUpdated -= new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
            pushChannel.ErrorOccurred -= new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
            pushChannel.HttpNotificationReceived -= new EventHandler<HttpNotificationEventArgs>(PushChannel_HttpNotificationReceived);
            pushChannel.ShellToastNotificationReceived -= new EventHandler<Microsoft.Phone.Notification.NotificationEventArgs>(PushChannel_ShellToastNotificationReceived);
            pushChannel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
            pushChannel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
            pushChannel.HttpNotificationReceived += new EventHandler<HttpNotificationEventArgs>(PushChannel_HttpNotificationReceived);
            pushChannel.ShellToastNotificationReceived += new EventHandler<Microsoft.Phone.Notification.NotificationEventArgs>(PushChannel_ShellToastNotificationReceived);
        }

        // Binds the push channel to the shell tile, allowing the configured domains for remote images
        private void BindToShellTile()
        {
            var allowedDomains = new Collection<Uri>();
            // The setting must exist and hold an XElement. Otherwise this throws, and the caller
            // logs the exception and continues.
            var allowedDomainsElement = (XElement)(IsolatedStorageSettings.ApplicationSettings["wl.allowedDomainsForRemoteImages"]);
            var allowedDomainsNodes = allowedDomainsElement.Elements();

            // Only domains starting with 'http' are added
            foreach (XElement domain in allowedDomainsNodes)
            {
                var value = domain.Value.Trim();
                // The prefix check lets both http and https addresses through.
                if (value.StartsWith("http"))
                {
                    allowedDomains.Add(new Uri(value));
                }
            }

            pushChannel.BindToShellTile(allowedDomains);
        }

        // When the channel URI is updated, it is passed back to the caller.
        private void PushChannel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e)
        {
            if (sender != null)
            {
                this.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, pushChannel.ChannelUri));
            }
        }

        // This event handler is called when an error occurs in the channel.
        private void PushChannel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
        {
            if (sender != null)
            {
                this.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, e.Message));
            }
        }

        // This event handler is called when a raw notification is received by the channel.
        // The body of the notification is passed to the Javascript code.
        private void PushChannel_HttpNotificationReceived(object sender, HttpNotificationEventArgs e)
        {
            string message;
            using (System.IO.StreamReader reader = new System.IO.StreamReader(e.Notification.Body))
            {
                message = reader.ReadToEnd();
            }
            dispatchNotificationMessageToJS(TYPE_RAW, message);
        }

        private void PushChannel_ShellToastNotificationReceived(object sender, Microsoft.Phone.Notification.NotificationEventArgs e)
        {
            string message = toastNotificationToJson(e);

            dispatchNotificationMessageToJS(TYPE_TOAST, message);
        }

        private void dispatchNotificationMessageToJS(string pushType, string message)
        {
            System.Console.WriteLine("Dispatching push " + pushType + " notification to javascript " + message);

            // The message is escaped and then parsed back by JSON.parse, so the script receives an
            // object and the message text must itself be JSON. For example, the body {"a":1}
            // becomes JSON.parse("{\"a\":1}").
            string[] param = { WL_CLIENT_PUSH_ONMESSAGE + "('{}',JSON.parse(\"" + escapeJsonString(message ?? string.Empty) + "\"))" };

            // The whole expression is run through eval.
            ScriptCallback callback = new ScriptCallback("eval", param); // ios uses eval.
            this.InvokeCustomScript(callback, false);

        }

        private string toastNotificationToJson(Microsoft.Phone.Notification.NotificationEventArgs e)
        {
            // This builds a flat JSON object whose values are all strings, with both keys and
            // values escaped.
            string returnValue = "{";
            foreach (string key in e.Collection.Keys)
            {
                string value;
                e.Collection.TryGetValue(key, out value);
                value = escapeJsonString(value ?? string.Empty);
                // Remove annoying wp pre-fix
                returnValue += "\"" + escapeJsonString(key) + "\"" + ": " + "\"" + value + "\"" + ",";
            }
            // This drops the trailing comma. With no keys it drops the opening brace instead,
            // which leaves only "}".
            returnValue = returnValue.Substring(0, returnValue.Length - 1);
            returnValue += "}";
            // "wp:" is removed everywhere in the output, including inside values. For example,
            // "wp:Text1" becomes "Text1".
            return returnValue.Replace("wp:", "");
        }

        // Escapes text for use inside a double-quoted JSON or JavaScript string literal.
        private static string escapeJsonString(string text)
        {
            // Text must not be null; callers pass an empty string in place of null.
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\\' || c == '"')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 0x20 || c == '\u2028' || c == '\u2029' || c == '<' || c == '>')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
