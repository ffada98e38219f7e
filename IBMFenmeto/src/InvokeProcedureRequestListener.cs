/*
 * Turns the reply to a procedure call into the typed responses the caller's listener receives, and
 * treats a transport success whose body isn't marked successful as a procedure failure.
 */
using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto {
    internal class InvokeProcedureRequestListener : WLRequestListener {

        public void onSuccess(WLResponse response) {
            WLProcedureInvocationResult wlProcedureInvocationResult = new WLProcedureInvocationResult(response);
            // isSuccessful is false when the isSuccessful field is missing or false, or when the
            // body isn't parseable JSON. Each of those cases ends in onFailure with
            // PROCEDURE_ERROR, which replaces any code parsed from the body.
            if (wlProcedureInvocationResult.isSuccessful()) {
                wlProcedureInvocationResult.getOptions().getResponseListener().onSuccess(wlProcedureInvocationResult);
            } else {
                WLProcedureInvocationFailResponse wlProcedureInvocationFailResponse = new WLProcedureInvocationFailResponse(response);
                wlProcedureInvocationFailResponse.setErrorCode(WLErrorCode.PROCEDURE_ERROR);
                wlProcedureInvocationFailResponse.getOptions().getResponseListener().onFailure(wlProcedureInvocationFailResponse);
            }
        }

        public void onFailure(WLFailResponse response) {
            // The wrapper copies the original error code and message.
            WLProcedureInvocationFailResponse wlProcedureInvocationFailResponse = new WLProcedureInvocationFailResponse(response);
            response.getOptions().getResponseListener().onFailure(wlProcedureInvocationFailResponse);
        }
    }
}
