/*
 * Answers the anti-XSRF realm's challenge by reading the WL-Instance-Id value from the challenge
 * JSON and logging it. It then stores that value as a client-wide header so later requests carry
 * it, and submits an answer with no payload.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace IBM.Fenmeto {
  public class AntiXSRFChallengeHandler : WLChallengeHandler {

        private static readonly String WL_INSTANCE_ID = "WL-Instance-Id";
        private static readonly String PROTOCOL_ERROR_MESSAGE = "Application will exit because wrong JSON arrived when processing it from AntiXSRFChallengeHandler with ";

        public AntiXSRFChallengeHandler(string realm) : base(realm) {
        }

        public override void handleSuccess(JObject identity) {

        }

        public override void handleFailure(JObject error) {
        }

        public override void handleChallenge(JObject challenge) {

            string wlInstanceIdVal;
            try {
                wlInstanceIdVal = challenge.Value<string>(WL_INSTANCE_ID);
                WLUtils.LOG(wlInstanceIdVal);
            } catch (JsonReaderException) {
                throw new Exception(PROTOCOL_ERROR_MESSAGE);
            }
            // The header dictionary's indexer overwrites an earlier value under the same key, so a
            // repeated challenge replaces the stored instance id instead of adding a second
            // header.
            WLClient.getInstance().addGlobalHeader(WL_INSTANCE_ID, wlInstanceIdVal);
            submitChallengeAnswer(null);
        }


    }
}
