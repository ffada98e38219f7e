/*
 * Lazily created client singleton that owns the configuration, the challenge handlers keyed by
 * realm, and the headers added to outgoing requests. connect must succeed before logActivity or
 * invokeProcedure, because the init request's listener sets isInitialized, which both methods
 * check. Each call builds WLRequestOptions, pairs them with a listener that interprets the reply,
 * and sends a WLRequest to a fixed server path: init, logactivity or query. Challenge handlers
 * reach back through getInstance, for example to add the instance-id header.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Resources;

namespace IBM.Fenmeto {
    public class WLClient {

        private static readonly String INIT_REQUEST_PATH = "init";
        private static readonly String INVOKE_PROCEDURE_REQUEST_PATH = "query";
        private static readonly String LOG_ACTIVITY_REQUEST_PATH = "logactivity";
        private static readonly String ACTION = "action";
        private static readonly String TEST = "test";
        private static readonly String ACTIVITY = "activity";
        private static readonly String ANTI_XSRF_REALM = "wl_antiXSRFRealm";
        private static readonly String NO_PROVISIONING_REALM = "wl_deviceNoProvisioningRealm";
        /// <summary>
        /// Keyed by realm; the constructor registers the two default handlers here.
        /// </summary>
        private Dictionary<String, BaseChallengeHandler<JObject>> challengeHandlerMap;
        private WLConfig wlConfig;
        private WLMessages msg;
        /// <summary>
        /// Maps header name to value; addGlobalHeadersToRequest copies these onto a request.
        /// </summary>
        private Dictionary<String,String> globalHeaders;
        private static WLClient wlClient = null;

        public bool isInitialized { set; get; }

        /// <summary>
        /// Set by connect and cleared by InitRequestListener once the init request finishes.
        /// </summary>
        internal bool connectInProgress { set; get; }

        private WLClient() {
            challengeHandlerMap = new Dictionary<string,BaseChallengeHandler<JObject>>();
            wlConfig = WLConfig.getWLConfig();
            globalHeaders = new Dictionary<string,string>();
            registerDefaultChallengeHandlers();
            connectInProgress = false;
            msg = WLMessages.getInstance();
        }

        public static WLClient getInstance() {
            // Created on the first call; later calls return the same instance.
            if (wlClient == null) {
                wlClient = new WLClient();
            }
            return wlClient;
        }

        private void registerDefaultChallengeHandlers() {
            registerChallengeHandler(new AntiXSRFChallengeHandler(ANTI_XSRF_REALM));
            registerChallengeHandler(new NoProvisioningChallengeHandler(NO_PROVISIONING_REALM));
        }

        private void registerChallengeHandler(BaseChallengeHandler<JObject> challengeHandler) {
            if (challengeHandler == null) {
                throw new FenmetoException(msg.getMessage("WLClient.CHALLENGE_HANDLER_NULL_ERROR"));
            }
            String challengeHandlerRealm = challengeHandler.getRealm();
            if (challengeHandlerRealm == null) {
                throw new FenmetoException(msg.getMessage("WLClient.NO_REALM_REGISTER_ERROR"));
            }
            // Dictionary.Add throws ArgumentException if a handler for the same realm is already
            // registered.
            challengeHandlerMap.Add(challengeHandlerRealm, challengeHandler);
        }

        public void connect(WLResponseListener responseListener) {
            lock (this) {
                if (connectInProgress) {
                    //connect already in progress (prevent re-entrance)
                    throw new FenmetoException(msg.getMessage("WLClient.CONNECT_IN_PROGRESS_ERROR"));
                }

                // Replaces the shared cookie container, so a new connect starts without cookies
                // from an earlier session.
                WLCookieManager.clearCookies();

                // Set before the request is sent, so a second connect throws until the init
                // listener clears the flag.
                connectInProgress = true;

                WLRequestOptions wlRequestOptions = new WLRequestOptions();
                // The init request carries action=test, and the caller's listener travels in the
                // options, where InitRequestListener reads it.
                wlRequestOptions.addParameter(ACTION, TEST);
                wlRequestOptions.setResponseListener(responseListener);

                InitRequestListener initRequestListener = new InitRequestListener();
                WLRequest wlRequest = new WLRequest(initRequestListener, wlRequestOptions, wlConfig);
                wlRequest.makeRequest(INIT_REQUEST_PATH);
            }
        }

        public void logActivity(String activityType) {
            if (!isInitialized) {
                throw new FenmetoException(msg.getMessage("WLClient.LOG_ACTIVITY_INIT_ERROR"));
            }

            if (activityType == null) {
                throw new FenmetoException(msg.getMessage("WLClient.ACTIVITY_NULL_ERROR"));
            }

            WLRequestOptions wlRequestOptions = new WLRequestOptions();
            wlRequestOptions.addParameter(ACTIVITY, activityType);

            // The outcome is only logged by LogActivityListener.
            LogActivityListener logActivityListener = new LogActivityListener();
            WLRequest wlRequest = new WLRequest(logActivityListener, wlRequestOptions, wlConfig);
            wlRequest.makeRequest(LOG_ACTIVITY_REQUEST_PATH);
        }

        public void invokeProcedure(WLProcedureInvocationData invocationData, WLResponseListener responseListener, WLRequestOptions requestOptions) {
            if (!isInitialized) {
                throw new FenmetoException(msg.getMessage("WLClient.INVOKE_PROCEDURE_INIT_ERROR"));
            }

            if (responseListener == null) {
                throw new FenmetoException(msg.getMessage("WLClient.INVOKE_PROCEDURE_RUN_ERROR"));
            }

            // When the caller passes options, that object is changed in place: its response
            // listener is set and the adapter, procedure and parameters entries are added.
            if (requestOptions == null) {
                requestOptions = new WLRequestOptions();
            }
            
            requestOptions.setResponseListener(responseListener);
            // invocationData must be non-null; its map supplies adapter, procedure and the
            // JSON-encoded parameters.
            requestOptions.addParameters(invocationData.getInvocationDataMap());

            InvokeProcedureRequestListener invokeProcedureRequestListener = new InvokeProcedureRequestListener();
            WLRequest wlRequest = new WLRequest(invokeProcedureRequestListener, requestOptions, getConfig());
            wlRequest.makeRequest(INVOKE_PROCEDURE_REQUEST_PATH);
        }

        public WLChallengeHandler getWLChallengeHandler(String realm) {
            try {
                // An unknown realm returns null. A registered handler that isn't a
                // WLChallengeHandler makes the cast throw InvalidCastException; both default
                // handlers derive from WLChallengeHandler.
                return (WLChallengeHandler)challengeHandlerMap[realm];
            } catch (KeyNotFoundException) {
                return null;
            }
        }

        public WLConfig getConfig() {
            return wlConfig;
        }

        public void addGlobalHeader(String headerkey, String headerValue) {
            // The indexer replaces an existing value for the same key instead of throwing.
            globalHeaders[headerkey] = headerValue;
        }

        public void removeGlobalHeader(String headerKey) {
            // Removing a key that isn't present does nothing.
            globalHeaders.Remove(headerKey);
        }

        public void addGlobalHeadersToRequest(HttpWebRequest request) {
            foreach (var item in globalHeaders) {
                // Overwrites any header of the same name already set on the request.
                request.Headers[item.Key] = item.Value;
            }
        }
    }
}
