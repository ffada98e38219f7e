/*
 * Callbacks through which WLRequest reports the outcome of each request.
 */
namespace IBM.Fenmeto
{
    public interface WLRequestListener
    {
        void onSuccess(WLResponse response);
        void onFailure(WLFailResponse response);
    }
}
