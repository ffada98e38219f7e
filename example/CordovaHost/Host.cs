// Does the Cordova host's part for the plug-in commands: lays out the page that they expect,
// runs the Initializer, calls actions by name, and prints each result and each script that
// reaches the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using WPCordovaClassLib;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;

namespace CordovaHost
{
    /// <summary>
    /// Keeps one command object per service across calls; the constructor must run first, since it
    /// builds the page and the view that Call's scripts go to.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Service name to its command, filled by Call on first use so later calls reuse the same
        /// object and its handlers.
        /// </summary>
        private readonly Dictionary<string, BaseCommand> commands = new Dictionary<string, BaseCommand>();
        /// <summary>
        /// Shared by all services, so each callback id is unique: a first call to X gives X1, then
        /// a call to Y gives Y2.
        /// </summary>
        private int callbackCount;

        public List<PluginResult> Results { get; } = new List<PluginResult>();
        public List<string> Scripts { get; } = new List<string>();
        public PhoneApplicationPage Page { get; }
        public Grid LayoutRoot { get; } = new Grid { Name = "LayoutRoot" };

        public Host()
        {
            // The phone starts an app in its own folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // Reuses an existing Application, since creating a second one in the same domain
            // throws.
            Application application = Application.Current ?? new Application();
            CordovaView view = new CordovaView();
            view.Browser.ScriptInvoked += (name, args) => Print(Scripts, "script " + name + ": " + string.Join(", ", args));
            // The view must stay the first child, because Call's script handler finds it as
            // LayoutRoot.Children[0].
            LayoutRoot.Children.Add(view);
            Page = new PhoneApplicationPage { Content = LayoutRoot };
            application.RootVisual = new PhoneApplicationFrame { Content = Page };
            // Built only for its side effects; the instance is not kept.
            new WPNativeLib.Initializer();
        }

        // Calls <Service>.<action> with its arguments as one JSON array string.
        public void Call(string service, string action, string arguments)
        {
            BaseCommand command;
            if (!commands.TryGetValue(service, out command))
            {
                // The true argument makes GetType throw when no class of that name exists, rather
                // than return null.
                Type type = typeof(WPNativeLib.Initializer).Assembly.GetType("Cordova.Extension.Commands." + service, true);
                // True lets a non-public parameterless constructor be used.
                command = (BaseCommand)Activator.CreateInstance(type, true);
                command.OnCommandResult += (sender, result) => Print(Results, result);
                command.OnCustomScript += (sender, script) => ((CordovaView)LayoutRoot.Children[0]).Browser.InvokeScript(script.ScriptName, script.Args);
                commands[service] = command;
            }
            // The counter is raised before use, so ids start at 1.
            command.CurrentCommandCallbackId = service + ++callbackCount;
            // Finds a public method named action and passes the JSON string as its one argument;
            // exceptions from it arrive wrapped in TargetInvocationException.
            command.GetType().GetMethod(action).Invoke(command, new object[] { arguments });
        }

        // The user taps the button with this label: on the application bar, in an open popup, or on the page.
        public void Tap(string label)
        {
            // The bar is searched first, so its button wins over a popup or page button with the
            // same label.
            var barButton = Page.ApplicationBar?.Buttons.Cast<Microsoft.Phone.Shell.ApplicationBarIconButton>().FirstOrDefault(b => b.Text == label);
            if (barButton != null)
            {
                barButton.Tap();
                return;
            }
            // Popups come before the page, so a popup's button is picked when both match.
            IEnumerable<UIElement> roots = VisualTreeHelper.GetOpenPopups().Select(p => p.Child).Concat(new[] { LayoutRoot });
            // First throws InvalidOperationException when no button matches.
            roots.SelectMany(Descendants).OfType<Button>().First(b => Equals(b.Content, label)).Tap();
        }

        private static IEnumerable<UIElement> Descendants(UIElement element)
        {
            // Only Panel children and UserControl content are walked.
            IEnumerable<UIElement> children = element is Panel panel ? panel.Children
                : element is UserControl control && control.Content != null ? new[] { control.Content }
                : Enumerable.Empty<UIElement>();
            // Depth-first, with each element before its children.
            return new[] { element }.Concat(children.SelectMany(Descendants));
        }

        private static void Print<T>(List<T> record, T item)
        {
            lock (record)
            {
                record.Add(item);
            }
            PluginResult result = item as PluginResult;
            // A result with KeepCallback prints as, for example, "result X1 OK msg (kept)".
            Console.WriteLine(result == null ? item.ToString()
                : "result " + result.CallbackId + " " + result.Result + " " + result.Message + (result.KeepCallback ? " (kept)" : ""));
        }
    }
}
