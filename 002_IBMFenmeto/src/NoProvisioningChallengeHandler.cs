using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto {
    public class NoProvisioningChallengeHandler : WLChallengeHandler {

      private static readonly string ID = "ID";

      public NoProvisioningChallengeHandler(string realm) : base (realm) { }
        
      public override void handleChallenge(JObject challenge) { }

      protected void onDeviceAuthDataReady(JObject data){
        JObject json = new JObject(data);
        json.Add(ID, data);
        submitChallengeAnswer(json);
      }

      public override void handleFailure(JObject error) {}

      public override void handleSuccess(JObject identity) {}
    }
}
