/*
 * Serialises challenge handling for one realm. The first request that meets a challenge becomes
 * the active request, later ones are parked in a waiting list, and the subclass's handleChallenge
 * does the realm-specific work. State changes lock on the handler instance, and the Synchronized
 * attribute on instance methods takes that same monitor, so the two styles exclude each other.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto {
    public abstract class BaseChallengeHandler<T> {

        private string realm;
        internal WLRequest activeRequest;
        private List<WLRequest> requestWaitingList;

        public string getRealm() {
            return realm;
        }

        public BaseChallengeHandler(string realm) {
            this.realm = realm;
            requestWaitingList = new List<WLRequest>();
        }

        internal void startHandleChallenge(WLRequest request, T challenge) {
            lock (this) {
                // Requests flagged as coming from a challenge skip the queue and never replace the
                // active request.
                if (!request.getOptions().isFromChallenge()) {
                    if (activeRequest != null) {
                        requestWaitingList.Add(request);
                        return;
                    }
                    activeRequest = request;
                }
            }
            // Called outside the lock, so a slow handler doesn't stop other requests from being
            // queued meanwhile.
            handleChallenge(challenge);
        }

        protected void submitFailure(WLResponse wlResponse) {
            // Requires an active request: its listener gets the failure, then the active slot and
            // the waiting list are emptied, and waiting requests get no callback.
            activeRequest.requestListener.onFailure(new WLFailResponse(wlResponse));
            clearChallengeRequests();
        }

        private void clearChallengeRequests() {
            lock (this) {
                activeRequest = null;
                clearWaitingList();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void releaseWaitingList() {
            foreach (WLRequest request in requestWaitingList) {
                // Each waiting request drops its expected answer for this realm before the list is
                // cleared.
                request.removeExpectedAnswer(realm);
            }
            clearWaitingList();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void clearWaitingList() {
            requestWaitingList.Clear();
        }

        public abstract void handleChallenge(T challenge);

    }
}
