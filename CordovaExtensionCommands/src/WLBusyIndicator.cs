/*
 * Shows and hides an indeterminate progress bar in a popup across the middle of the screen. The
 * popup and bar are built once for each command object and sized from the host content at that
 * moment; show and hide only switch the popup's IsOpen on the UI dispatcher and then report
 * success.
 */
using System.Windows;
using System.Windows.Controls;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;
using Microsoft.Phone.Controls;

using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace Cordova.Extension.Commands
{
    public class WLBusyIndicator : BaseCommand
    {
        ProgressBar pb;
        Popup popup;

        public WLBusyIndicator()
        {
            double appFrameWidth = Application.Current.Host.Content.ActualWidth;
            double appFrameHeight = Application.Current.Host.Content.ActualHeight;

            pb = new ProgressBar();
            pb.IsIndeterminate = true;
            pb.Width = appFrameWidth;
            pb.Height = 43;
            pb.HorizontalAlignment = HorizontalAlignment.Left;
            pb.VerticalAlignment = VerticalAlignment.Top;

            popup = new Popup();
            // Half the screen height minus the bar height of 43, so on an 800-pixel-tall screen
            // the bar starts at 357.
            popup.VerticalOffset = appFrameHeight / 2 - 43;
            popup.HorizontalOffset = 25;
            popup.Width = appFrameWidth;
            popup.Child = pb;
            popup.IsOpen = false;

            pb.Visibility = Visibility.Visible;
        }

        public void show(string options)
        {
            show(true);
        }

        public void hide(string options)
        {
            show(false);
        }

        /// <summary>
        /// Both commands use this body, and their options are ignored.
        /// </summary>
        private void show(bool show)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                popup.IsOpen = show;
                DispatchCommandResult();
            });
        }
    }
}
