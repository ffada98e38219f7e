/*
 * Success and failure callbacks that WLRequestOptions can hold for a request.
 */
namespace IBM.Fenmeto
{
    public interface WLResponseListener
    {
        void onSuccess(WLResponse response);
        void onFailure(WLFailResponse response);
    }
}
