/*
 * Abstract JSON-based challenge handler: it hands an answer for its realm to the active request,
 * then clears that request and releases the waiting ones, while subclasses define success and
 * failure handling.
 */
using Newtonsoft.Json.Linq;
using System;

namespace IBM.Fenmeto {
    public abstract class WLChallengeHandler : BaseChallengeHandler<JObject> {

        public WLChallengeHandler(string realm) : base(realm) {
        }

        public void submitChallengeAnswer(Object answer) {
            try {
                // A null answer withdraws the realm's expected answer instead of submitting one.
                if (answer == null) {
                    activeRequest.removeExpectedAnswer(getRealm());
                } else {
                    activeRequest.submitAnswer(getRealm(), answer);
                }
            } catch (Exception exc) {
                // Errors are only logged, so the reset below still runs after a failed submit.
                WLUtils.LOG(exc.StackTrace);
            }
            // The active request is answered: the next challenge is handled, and the requests
            // that waited are resent.
            activeRequest = null;
            releaseWaitingList();
        }

        public abstract void handleSuccess(JObject identity);

        public abstract void handleFailure(JObject error);
    }
}
