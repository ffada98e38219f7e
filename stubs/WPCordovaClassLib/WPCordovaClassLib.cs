// Stand-in for the Cordova host's class library (WPCordovaClassLib): the base of the plug-in
// commands, their results and scripts, the JSON helper, and the page's CordovaView. The host
// listens to OnCommandResult and OnCustomScript to hand results and scripts to the page.
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using WPCordovaClassLib.Cordova;

namespace WPCordovaClassLib
{
    public class CordovaView : UserControl
    {
        public WebBrowser Browser { get; } = new WebBrowser();
    }
}

namespace WPCordovaClassLib.Cordova
{
    public class PluginResult : EventArgs
    {
        /// <summary>
        /// Only OK and ERROR exist here, while Cordova's PluginResult.Status also has values such
        /// as NO_RESULT, INVALID_ACTION and JSON_EXCEPTION.
        /// </summary>
        public enum Status { OK, ERROR }

        public PluginResult(Status status) : this(status, null)
        {
        }

        public PluginResult(Status status, object message)
        {
            Result = status;
            Message = JSON.JsonHelper.Serialize(message);
        }

        public Status Result { get; private set; }

        // The message as JSON, as the page's script receives it.
        public string Message { get; private set; }

        public bool KeepCallback { get; set; }

        public string CallbackId { get; set; }
    }

    public class ScriptCallback : EventArgs
    {
        public ScriptCallback(string function, string[] args)
        {
            ScriptName = function;
            Args = args;
        }

        public string ScriptName { get; private set; }

        public string[] Args { get; private set; }
    }
}

namespace WPCordovaClassLib.Cordova.Commands
{
    public abstract class BaseCommand
    {
        public string CurrentCommandCallbackId { get; set; }

        public event EventHandler<PluginResult> OnCommandResult;

        public event EventHandler<ScriptCallback> OnCustomScript;

        public void DispatchCommandResult()
        {
            DispatchCommandResult(new PluginResult(PluginResult.Status.OK));
        }

        public void DispatchCommandResult(PluginResult result)
        {
            DispatchCommandResult(result, CurrentCommandCallbackId);
        }

        public void DispatchCommandResult(PluginResult result, string callbackId)
        {
            result.CallbackId = callbackId;
            OnCommandResult?.Invoke(this, result);
        }

        public void InvokeCustomScript(ScriptCallback script, bool removeHandler)
        {
            OnCustomScript?.Invoke(this, script);
        }
    }
}

namespace WPCordovaClassLib.Cordova.JSON
{
    public static class JsonHelper
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static T Deserialize<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json);
        }

        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, options);
        }
    }
}
