/*
 * Answers the no-provisioning realm's challenge with device-authentication data built around the
 * challenge's token.
 */
using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto {
    public class NoProvisioningChallengeHandler : BaseDeviceAuthChallengeHandler {

      private static readonly string ID = "ID";
      private static readonly string TOKEN = "token";

      public NoProvisioningChallengeHandler(string realm) : base (realm) { }
        
      public override void handleChallenge(JObject challenge) {
        // A challenge without a token field passes null as the token.
        getDeviceAuthDataAsync(challenge.Value<string>(TOKEN));
      }

      protected override void onDeviceAuthDataReady(JObject data){
        // The answer copies the payload's token, app and device properties, and also nests the
        // whole payload under the ID key.
        JObject json = new JObject(data);
        json.Add(ID, data);
        submitChallengeAnswer(json);
      }

      public override void handleFailure(JObject error) {}

      public override void handleSuccess(JObject identity) {}
    }
}
