/*
 * Builds a native dialog from three script arguments: the message, the title and a JSON array of
 * button labels. The dialog is a popup holding a vertical stack of title, scrollable message, a
 * row of buttons and a transparent filler, and it is opened on the UI dispatcher. Pressing a
 * button closes the popup and returns that button's zero-based index as the command result.
 * ButtonPanel lays the buttons out side by side and narrows the wide ones when the row does not
 * fit.
 */
using Cordova.Extension.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;
using WPCordovaClassLib.Cordova.JSON;
using Microsoft.Phone.Controls;
using System.Windows.Controls.Primitives;

using Microsoft.Phone;
using System.Windows.Resources;
using Microsoft.Phone.Shell;


namespace Cordova.Extension.Commands
{
	public class WLCustomDialog : BaseCommand
    {
        /// <summary>
        /// Height cap in pixels for the message area; a vertical scrollbar is offered only when the
        /// message panel needs more than this.
        /// </summary>
        private static readonly int MAX_MSG_HEIGHT = 500;
        /// <summary>
        /// One popup per command object, reused by every showDialog call; its content is replaced
        /// each time.
        /// </summary>
        private Popup popup = new Popup();
        // show native dialog
        public void showDialog(string options)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                show(options);
            });

        }

        // invoked when the user presses a dialog button
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The pressed button's index is the result, so the second label yields 1.
            CustomDialogButton btn = e.OriginalSource as CustomDialogButton;
            popup.IsOpen = false;
            DispatchCommandResult(new PluginResult(PluginResult.Status.OK, btn.Index));
        }

        private void show(string options)
        {
            string[] args = JsonHelper.Deserialize<string[]>(options);
            // Exactly three strings are required; any other count is logged, and the method
            // returns without dispatching a result.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Dialog should have 3 parmas (title,msg,buttons)");
                return;
            }

            // The third argument is itself JSON text, so it is deserialized a second time into the
            // label array.
            string[] btns = JsonHelper.Deserialize<string[]>(args[2]);
            double appFrameWidth = Application.Current.Host.Content.ActualWidth;
            double appFrameHeight = Application.Current.Host.Content.ActualHeight;
            StackPanel outerPanel = new StackPanel();
            outerPanel.Orientation = Orientation.Vertical;
            StackPanel titlePanel = new StackPanel();
            titlePanel.Orientation = Orientation.Vertical;

            // The same brush object, at opacity 0.85, is used as the background of the title,
            // message and button panels.
            Brush backgroundBrush = (Brush)Application.Current.Resources["PhoneBackgroundBrush"];
            backgroundBrush.Opacity = 0.85;
            titlePanel.Background = backgroundBrush;
            titlePanel.Width = appFrameWidth;
            // The title is args[1] and the message is args[0], the reverse of the order in the
            // error text above.
            titlePanel.Children.Add(addTextBlock(args[1], true));

            StackPanel messagePanel = new StackPanel();
            ScrollViewer scrollViewer = new ScrollViewer();
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            TextBlock messageText = addTextBlock(args[0], false);
            scrollViewer.Content = messageText;
            messagePanel.MaxHeight = MAX_MSG_HEIGHT;
            messagePanel.Orientation = Orientation.Vertical;
            messagePanel.Background = backgroundBrush;
            messagePanel.Width = appFrameWidth;
            messagePanel.Children.Add(scrollViewer);

            ButtonPanel buttonPanel = new ButtonPanel();
            buttonPanel.HorizontalAlignment = HorizontalAlignment.Center;
            StackPanel holderPanel = new StackPanel();
            holderPanel.Background = backgroundBrush;
            holderPanel.Children.Add(buttonPanel);
            holderPanel.Width = appFrameWidth;
            for (int i = 0; i < btns.Length; i++)
            {
                // Only the text before the first colon is shown, so "OK:1" shows "OK"; a label
                // with no colon is shown whole.
                string text = btns[i].Split(':')[0];
                CustomDialogButton btn = new CustomDialogButton(i, text);
                btn.Click += button_Click;
                buttonPanel.Children.Add(btn);
            }

            StackPanel tempPanel = new StackPanel();
            tempPanel.Background = (Brush)Application.Current.Resources["TransparentBrush"];
            tempPanel.Width = appFrameWidth;

            outerPanel.Children.Add(titlePanel);
            outerPanel.Children.Add(messagePanel);
            outerPanel.Children.Add(holderPanel);

            // The transparent filler is sized from the frame height minus the stack's ActualHeight
            // at this moment, which stretches the popup below the buttons.
            tempPanel.Height = appFrameHeight - outerPanel.ActualHeight;
            outerPanel.Children.Add(tempPanel);

            // Setting Child to null first detaches the tree left by an earlier call before the new
            // one is attached.
            popup.Child = null;
            popup.Child = outerPanel;
            popup.VerticalOffset = 25;
            popup.HorizontalOffset = 0;
            popup.IsOpen = true;


            /* Scroll Visibility Settings */
            scrollViewer.MaxHeight = MAX_MSG_HEIGHT + 100;
            // UpdateLayout forces a layout pass so RenderSize is real. The scrollbar is then
            // turned off for panels up to 500 pixels high, including exactly 500, and set to Auto
            // above that.
            messagePanel.UpdateLayout();
            scrollViewer.VerticalScrollBarVisibility = (messagePanel.RenderSize.Height <= MAX_MSG_HEIGHT) ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Makes wrapping text in the phone foreground brush; titles use the Title2 style in extra
        /// bold, and messages use the Title3 style.
        /// </summary>
        private TextBlock addTextBlock(string text, bool isTitle)
        {
            TextBlock txtPanel = new TextBlock();
            txtPanel.Foreground = (Brush)Application.Current.Resources["PhoneForegroundBrush"];
            if (isTitle)
            {
                txtPanel.Style = (Style)Application.Current.Resources["PhoneTextTitle2Style"];
                txtPanel.FontWeight = FontWeights.ExtraBold;
            }
            else
            {
                txtPanel.Style = (Style)Application.Current.Resources["PhoneTextTitle3Style"];
            }

            txtPanel.Text = text;
            txtPanel.TextWrapping = TextWrapping.Wrap;
            // With MaxHeight stacking, each line is as tall as its tallest element.
            txtPanel.LineStackingStrategy = LineStackingStrategy.MaxHeight;
            return txtPanel;
        }

        // Button carrying its index, and a panel that lays the buttons out in a row
        internal class CustomDialogButton : Button
        {
            /// <summary>
            /// The index records the label's position in the array and becomes the dialog's result
            /// when this button is pressed.
            /// </summary>
            public CustomDialogButton(int index, string text)
            {
                Index = index;
                this.Content = text;
            }

            public int Index { get; set; }
        }

        internal class ButtonPanel : Panel
        {
            /// <summary>
            /// Places each button at a running x offset with its desired size, aligned to the top,
            /// so widths 100 and 150 go at x 0 and x 100. The returned size is never smaller than
            /// finalSize.
            /// </summary>
            protected override Size ArrangeOverride(Size finalSize)
            {
                finalSize = base.ArrangeOverride(finalSize);
                Size maxSize = new Size();
                double initWidth = 0;
                foreach (Button bt in this.Children)
                {
                    Size sz = bt.DesiredSize;
                    Rect r = new Rect(initWidth, 0, sz.Width, sz.Height);
                    bt.Arrange(r);
                    initWidth += sz.Width;
                    maxSize.Width += sz.Width;
                    maxSize.Height = Math.Max(maxSize.Height, sz.Height);
                }

                return new Size(Math.Max(maxSize.Width, finalSize.Width), Math.Max(maxSize.Height, finalSize.Height));
            }

            protected override Size MeasureOverride(Size availableSize)
            {
                Size maxSize = new Size();
                foreach (Button bt in this.Children)
                {
                    bt.Measure(availableSize);
                    maxSize.Width = maxSize.Width + bt.DesiredSize.Width;
                    maxSize.Height = Math.Max(maxSize.Height, bt.DesiredSize.Height);
                }

                // A button counts as wide when it is more than twice the row height, so a row 70
                // high sets the limit at 140.
                double maxSingleButtonWidth = maxSize.Height * 2;
                double numGreatButtons = 0;
                // Starts from the available width and below subtracts the width of each button
                // that is not wide.
                double remainSize = availableSize.Width;

                foreach (Button bt in this.Children)
                {
                    Size s = bt.DesiredSize;

                    if (s.Width > maxSingleButtonWidth)
                    {
                        numGreatButtons++;
                    }
                    else
                    {
                        remainSize -= bt.DesiredSize.Width;
                    }
                }
                // Used only when the row overflows, at least one button is wide and some width is
                // left. With 480 available, buttons 100, 300 and 250, and a limit of 140, the 380
                // left over is split and each wide button gets Width 190.
                if (maxSize.Width > availableSize.Width && numGreatButtons > 0 && remainSize > 0)
                {
                    double sizeToDistribute = remainSize / numGreatButtons;
                    foreach (Button bt in this.Children)
                    {
                        if (bt.DesiredSize.Width > maxSingleButtonWidth)
                        {
                            bt.Width = sizeToDistribute;
                        }
                    }
                }
                // The width comes from the total before any narrowing and is capped at the
                // available width.
                return new Size(Math.Min(maxSize.Width, availableSize.Width), maxSize.Height);
            }
        }
    }
}
