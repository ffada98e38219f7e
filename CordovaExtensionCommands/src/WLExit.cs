/*
 * Ends the application through Application.Terminate on the exit command, without sending a
 * command result.
 */
using System.Windows;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;
using WPCordovaClassLib.Cordova.JSON;

namespace Cordova.Extension.Commands
{
    public class WLExit : BaseCommand
    {
        public void exit(string options)
        {
            Application.Current.Terminate();
        }
    }
}
