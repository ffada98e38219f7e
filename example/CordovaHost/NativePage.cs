// A native page for WLNativePage.show ["CordovaHost.CordovaHost.NativePage", data]: its Back
// button returns to the web page with the data it was shown.
using System.Windows.Controls;
using Cordova.Extension.Commands;

namespace CordovaHost
{
    public class NativePage : UserControl
    {
        public NativePage()
        {
            Button back = new Button { Content = "Back" };
            back.Click += (sender, e) => WLNativePage.backFromNative(this, "back with " + WLNativePage.Data);
            Content = back;
        }
    }
}
