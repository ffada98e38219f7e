using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto {
  public abstract class BaseDeviceAuthChallengeHandler : WLChallengeHandler {

      private static readonly string ID = "id";
      private static readonly string VERSION = "version";

      public BaseDeviceAuthChallengeHandler(string realm) : base (realm) { }  

      protected abstract void onDeviceAuthDataReady(JObject data);

      protected void getDeviceAuthDataAsync(string token) {
        JObject securityTokenData = new JObject();
        JObject appData = new JObject();
        JObject devicePropertiesData = new JObject();
        WLClient client = WLClient.getInstance();
        appData.Add(ID, client.getConfig().getAppId());
        appData.Add(VERSION, client.getConfig().getApplicationVersion());
      }
    }
}
