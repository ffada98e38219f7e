/*
 * Assembles the device-authentication payload that subclasses send as a challenge answer. It
 * combines the challenge token, the app id and version from the client configuration, and the
 * device properties parsed from the device-info JSON string.
 */
using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto {
  public abstract class BaseDeviceAuthChallengeHandler : WLChallengeHandler {

      private static readonly string ID = "id";
      private static readonly string VERSION = "version";
      private static readonly string TOKEN = "token";
      private static readonly string APP = "app";
      private static readonly string DEVICE = "device";

      public BaseDeviceAuthChallengeHandler(string realm) : base (realm) { }  

      protected abstract void onDeviceAuthDataReady(JObject data);

      protected void getDeviceAuthDataAsync(string token) {
        // Builds {token, app: {id, version}, device: {...}} and calls onDeviceAuthDataReady before
        // returning; JObject.Parse throws JsonReaderException if the device-info string isn't a
        // JSON object.
        JObject securityTokenData = new JObject();
        JObject appData = new JObject();
        JObject devicePropertiesData = new JObject();
        WLClient client = WLClient.getInstance();
        appData.Add(ID, client.getConfig().getAppId());
        appData.Add(VERSION, client.getConfig().getApplicationVersion());
        devicePropertiesData.Merge(JObject.Parse(WLRequest.getDeviceInfoJSONString()));
        securityTokenData.Add(TOKEN, token);
        securityTokenData.Add(APP, appData);
        securityTokenData.Add(DEVICE, devicePropertiesData);
        onDeviceAuthDataReady(securityTokenData);
      }
    }
}
