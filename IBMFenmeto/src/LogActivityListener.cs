/*
 * Only logs the outcome of a log-activity request, prefixed with a localized message; the caller
 * of logActivity gets no callback.
 */
namespace IBM.Fenmeto {
    internal class LogActivityListener : WLRequestListener {

        public void onFailure(WLFailResponse failResponse) {
            WLUtils.LOG(WLMessages.getInstance().getMessage("WLClient.LOG_ACTIVITY_FAIL") + failResponse.getErrorMsg());
        }

        public void onSuccess(WLResponse response) {
            WLUtils.LOG(WLMessages.getInstance().getMessage("WLClient.LOG_ACTIVITY_SUCCESS") + response.ToString());
        }
    }
}
