/*
 * Completes a connect call: on success it marks the shared client initialized, then forwards the
 * outcome to the caller's listener.
 */
using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto {
    internal class InitRequestListener : WLRequestListener {

        public void onSuccess(WLResponse response) {
            WLClient.getInstance().isInitialized = true;
            response.getOptions().getResponseListener().onSuccess(response);
            // Cleared only after the caller's callback returns, so calling connect from inside
            // that callback throws the connect-in-progress error.
            WLClient.getInstance().connectInProgress = false;
        }

        public void onFailure(WLFailResponse response) {
            response.getOptions().getResponseListener().onFailure(response);
            WLClient.getInstance().connectInProgress = false;
        }
    }
}
