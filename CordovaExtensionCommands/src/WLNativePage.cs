/*
 * Loads a user control by reflection from an assembly and type named in script and adds it to the
 * current page's LayoutRoot grid. An optional second argument is kept in static Data for the
 * control to read. Only one native page can be shown at a time: when the grid already holds more
 * than one child, the call fails. Showing the control sends no result; when the control closes it
 * calls backFromNative, which removes it and completes the pending command with the given string
 * through the instance saved in the static _this field.
 */
using System;

using System.Reflection;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;
using WPCordovaClassLib.Cordova.JSON;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace Cordova.Extension.Commands
{
	public class WLNativePage : BaseCommand
    {
        private UserControl currentControl;

        public void show(string options)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                string className = null;
                try
                {
                    // The first array item is the class spec; a parse failure is returned as an
                    // error result with the exception message.
                    className = JsonHelper.Deserialize<string[]>(options)[0];
                    // if there's 2 params, second one is data to be used.
                    if (JsonHelper.Deserialize<string[]>(options).Length > 1)
                    {
                        Data = JsonHelper.Deserialize<string[]>(options)[1];
                    }
                }
                catch (Exception ex)
                {
                    DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, ex.Message));
                    return;
                }
                if (className == null)
                {
                    DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR,
                        "ClassName cannot be null"));
                    return;
                }
                try
                {
                    // The spec needs at least three dot-separated parts, so "Asm.Ns.Type" gives
                    // assembly "Asm" and type "Ns.Type". Fewer parts throw
                    // IndexOutOfRangeException, which is caught below; parts after the third are
                    // ignored.
                    string[] parts = className.Split('.');
                    // parts[0] is dlls name
                    // parts[1].parts[2] is fully qualified classname
                    currentControl = (UserControl)createUnknownObject(parts[0], parts[1]+"."+parts[2]);
                    // create unknown class
                    if (currentControl == null)
                    {
                        DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR,
                            "Attempt to reflect UserControl returned null"));
                        return;
                    }
                    PhoneApplicationPage currentPage = null;
                    PhoneApplicationFrame mainFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                    if (mainFrame == null)
                    {
                        DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR,
                            "Root visual element should be of phone application frame type"));
                        return;
                    }

                    currentPage = mainFrame.Content as PhoneApplicationPage;
                    if (currentPage == null)
                    {
                        DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR,
                            "Page element could not be created"));
                        return;
                    }
                    // Kept in a static field so backFromNative can remove the control later; more
                    // than one child in it counts as a native page that is already loaded.
                    grid = currentPage.FindName("LayoutRoot") as Grid;
                    if (grid != null && grid.Children.Count > 1)
                    {
                        // ^ only have a single instance of a native page. if one is already loaded. return.
                        DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR,
                            "A native page is already loaded. Cannot call another native page."));
                        return;
                    }
                    
                    if (grid == null)
                    {
                        DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR,
                            "Grid element error could not be created"));
                        return;
                    }

                    grid.Children.Add(currentControl);
                    // Saved so the static backFromNative can finish this command; the success
                    // result is sent only then.
                    _this = this;
                    // save this - to callback js after native page closes.
                }
                catch (Exception e)
                {
                    DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR,
                            e.Message));
                }
            });
        }

        private static string data;
        private static Grid grid;
        private static WLNativePage _this;

        public static string Data
        {
            get { return data; }
            private set
            {
                data = value;
            }
        }

        private object createUnknownObject(string assemblyName, string objectTypeName)
        {
            // Fairly obvious that it creates an object
            Assembly assembly = Assembly.Load(assemblyName);
            // GetType returns null for an unknown type name, and Activator.CreateInstance then
            // throws ArgumentNullException, which show reports as an error. The type needs a
            // public parameterless constructor.
            Type type = assembly.GetType(objectTypeName);
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Takes the control away from the saved grid and completes the pending show with args as
        /// an OK result.
        /// </summary>
        public static void backFromNative(UserControl uc, string args)
        {
            // called when native page is wishing to close.
            grid.Children.Remove(uc);
            // _this is still null when no show call has reached the point of adding a control.
            if (_this != null)
            {
                _this.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, args));
            }
        }
    }
}
