/*
 * Opens the URL given as the first script argument in the phone's web browser through
 * WebBrowserTask, then reports success.
 */
using System;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;
using WPCordovaClassLib.Cordova.JSON;
using Microsoft.Phone.Tasks;

namespace Cordova.Extension.Commands
{
    public class WLOpenURL : BaseCommand
    {
        public void open(string options)
        {
            string[] args = JsonHelper.Deserialize<string[]>(options);
            string url = args[0];

            WebBrowserTask webBrowserTask = new WebBrowserTask();
            // new Uri(string) needs an absolute URL; a relative or malformed one throws
            // UriFormatException.
            webBrowserTask.Uri = new Uri(url);
            webBrowserTask.Show();
            DispatchCommandResult();
        }
    }
}
