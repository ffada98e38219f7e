using Newtonsoft.Json.Linq;
using System;

namespace IBM.Fenmeto {
    public abstract class WLChallengeHandler : BaseChallengeHandler<JObject> {

        public WLChallengeHandler(string realm) : base(realm) {
        }

        public void submitChallengeAnswer(Object answer) {
            try {
                if (answer == null) {
                    activeRequest.removeExpectedAnswer(getRealm());
                } else {
                    activeRequest.submitAnswer(getRealm(), answer);
                }
            } catch (Exception exc) {
                WLUtils.LOG(exc.StackTrace);
            }
        }

        public abstract void handleSuccess(JObject identity);

        public abstract void handleFailure(JObject error);
    }
}
