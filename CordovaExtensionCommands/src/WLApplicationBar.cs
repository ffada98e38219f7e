/*
 * Lets script build and change the application bar of the current phone page. Buttons are created,
 * updated and removed on the UI dispatcher, and each one is kept in a static map under its
 * script-side id so later calls can find it. A static enable flag is combined with each button's
 * own requested enabled state, so turning the whole bar off and on again restores each button's
 * setting. A button tap finds the page's Cordova view and evaluates script that runs the callback
 * of the menu item with the same id.
 */
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.Text;
using System.Xml.Linq;
using System;
using System.Windows.Resources;
using System.Windows;
using WPCordovaClassLib;
using System.Collections.Generic;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;
using WPCordovaClassLib.Cordova.JSON;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Cordova.Extension.Commands
{
    public class WLApplicationBar : BaseCommand
    {
        /// <summary>
        /// The bar of the page that was current when this command object was built; every later
        /// call works on this bar, not on whatever page is shown later.
        /// </summary>
        private IApplicationBar applicationBar;

        private static string skinName;

        //Key - element id ; Value - AppBar Button
        private static Dictionary<string, CustomAppBarButton> idToItem = new Dictionary<string, CustomAppBarButton>();
		
		//store the status of the buttons
		private static bool enableState = true;

        public WLApplicationBar()
        {
            // Assumes the root visual is a PhoneApplicationFrame showing a PhoneApplicationPage;
            // anything else makes the cast throw InvalidCastException.
            PhoneApplicationPage currentPage = (PhoneApplicationPage) (((PhoneApplicationFrame)Application.Current.RootVisual).Content);
            if (currentPage.ApplicationBar == null)
            {
                // A bar is created when the page has none, so the Buttons calls below never meet a
                // null bar.
                currentPage.ApplicationBar = new ApplicationBar();
            }
            applicationBar = currentPage.ApplicationBar;
        }

        public void init(string options)
        {
            string[] args = JsonHelper.Deserialize<string[]>(options);
            skinName = args[0];
            DispatchCommandResult();
        }

        public void addItem(string options)
        {
            // Add application bar button
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Expected arguments are id, label text, icon path and an enabled flag written as
                // "true" or "false"; populateArgsToItem reads all but the id.
                string[] args = JsonHelper.Deserialize<string[]>(options);
                CustomAppBarButton button = new CustomAppBarButton();
                button.id = args[0];
                populateArgsToItem(button, args);
                button.Click += onButtonClick;
                applicationBar.Buttons.Add(button);
                // A repeated id makes Dictionary.Add throw after the button is already on the bar,
                // and then no result is dispatched.
                idToItem.Add(button.id, button);
                DispatchCommandResult();
            });
        }

        public void updateItem(string options)
        {
            // Update application bar button
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                string[] args = JsonHelper.Deserialize<string[]>(options);
                string id = args[0];

                // An unknown id makes the indexer throw KeyNotFoundException; the click handler
                // attached in addItem stays in place.
                CustomAppBarButton button = idToItem[id];
                populateArgsToItem(button, args);

                DispatchCommandResult();
            });
        }

        private void populateArgsToItem(CustomAppBarButton button, string[] args)
        {
            button.Text = args[1];
            // Puts exactly one slash before the path, so "icons/ok.png" and "/icons/ok.png" both
            // become the relative Uri "/applicationBar/icons/ok.png".
            string iconUriString = ((args[2].StartsWith("/")) ? "" : "/") + args[2];
            string iconUri = "/applicationBar" + iconUriString;
            button.IconUri = new Uri(iconUri, UriKind.Relative);
            // The requested state is stored apart from IsEnabled so setEnabled can restore it
            // later; Boolean.Parse ignores case and throws on any other text.
            button.originalIsEnabled = Boolean.Parse(args[3]);
            button.IsEnabled = button.originalIsEnabled && enableState; // update the enabled state.
        }
        public void removeItem(string options)
        {
            // Remove application bar button
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                string[] args = JsonHelper.Deserialize<string[]>(options);
                string id = args[0];
                // The map is read before its entry is removed; an unknown id throws here and
                // leaves both the bar and the map unchanged.
                applicationBar.Buttons.Remove(idToItem[id]);
                idToItem.Remove(id);
                DispatchCommandResult();
            });
        }

        public void removeItems(string options)
        {
            // Remove all application bar buttons
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Clears the map and the bar together so no ids stay behind; the bar-wide enable
                // flag is left as it is.
                idToItem.Clear();
                applicationBar.Buttons.Clear();
                DispatchCommandResult();
            });
        }

        public void setVisible(string options)
        {
            // The arguments are parsed on the calling thread, and only the bar change runs on the
            // dispatcher.
            string[] args = JsonHelper.Deserialize<string[]>(options);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                bool visible = Boolean.Parse(args[0]);
                applicationBar.IsVisible = visible;
            });
        }

        public void isVisible(string options)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Read on the dispatcher and sent as the lowercase string "true" or "false".
                DispatchCommandResult(new PluginResult(PluginResult.Status.OK, applicationBar.IsVisible.ToString().ToLower()));
            });
        }

        public void setEnabled(string options)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                string[] args = JsonHelper.Deserialize<string[]>(options);
                bool newState = Boolean.Parse(args[0]);
                // Nothing happens when the state is unchanged. Otherwise each button becomes
                // originalIsEnabled AND the flag, so a button added with "false" stays disabled
                // after setEnabled("true").
                if (newState != enableState) // update only if new state
                {
                    enableState = newState;
                    // The cast assumes every bar button was made by addItem.
                    foreach (CustomAppBarButton button in applicationBar.Buttons)
                    {
                        //set the button state
                        button.IsEnabled = button.originalIsEnabled && enableState;
                    }
                }
            });
        }

        public void isEnabled(string options)
        {
            // Reads the static flag directly on the calling thread, without the dispatcher.
            DispatchCommandResult(new PluginResult(PluginResult.Status.OK, enableState.ToString().ToLower())); 
        }

        public void setOpacity(string options)
        {
            string[] args = JsonHelper.Deserialize<string[]>(options);
            // Double.Parse uses the current culture, so the decimal separator must match the
            // device settings.
            double opacity = Double.Parse(args[0]);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                applicationBar.Opacity = opacity;
                DispatchCommandResult();
            });
        }

        private void onButtonClick(object sender, EventArgs e)
        {
			CustomAppBarButton clickedButton = (CustomAppBarButton)sender;

            // build command response js code here
            PhoneApplicationPage currentPage = (PhoneApplicationPage)(((PhoneApplicationFrame)Application.Current.RootVisual).Content);
            // Assumes the page content is a Grid whose first child is the CordovaView; any other
            // layout makes a cast throw.
            Grid currentMainPage = (Grid) currentPage.Content;
            CordovaView cView = (CordovaView)currentMainPage.Children[0];

            // Evaluates script that calls _invokeCallback on the menu item with the escaped id, so
            // the tap reaches the matching item in script.
            cView.Browser.InvokeScript("eval", new string[]{
				"WL.OptionsMenu.getItem('"+escapeJsString(clickedButton.id)+"')._invokeCallback()"});
        }

        private static string escapeJsString(string value)
        {
            if (value == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-' || c == '.')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
            }
            return sb.ToString();
        }
		
		/// <summary>
		/// An application bar button that also holds its script-side id and the enabled state that
		/// script asked for.
		/// </summary>
		internal class CustomAppBarButton : ApplicationBarIconButton
        {
            public string id { get; set; }
            public bool originalIsEnabled { get; set; }
        }
    }
}
