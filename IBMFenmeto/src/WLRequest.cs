/*
 * Sends one POST call to the server's app URL and reports the outcome to a WLRequestListener,
 * handling authentication challenges along the way. sendRequest builds the URL from WLConfig and
 * the query parameters, then adds config, option, global and challenge-answer headers plus the
 * shared cookies. It then starts an asynchronous chain: requestCallback opens and closes the empty
 * request body, and responseCallback reads the reply. A 401 carrying the composite challenge
 * header, or a 403 whose body holds an authentication failure, is routed to the registered
 * WLChallengeHandler objects. Handlers reply through submitAnswer or removeExpectedAnswer, and
 * once no expected answer is still null the same path is sent again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Phone.Info;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace IBM.Fenmeto
{
    internal class WLRequest
    {
        private string requestPath = "";
        private HttpWebRequest postRequest = null;
        private WLRequestOptions requestOptions = null;

        private WLConfig config = null;
        internal WLRequestListener requestListener = null;

        private static readonly string AUTHENTICATION_FAILURE = "WL-Authentication-Failure";
        private static readonly string ACCESS_DENIED = "WLClient.accessDenied";
        private static readonly string REASON = "reason";
        private static readonly string CHALLENGES = "challenges";
        private static readonly string COOKIE = "cookie";
        private static readonly string POST = "POST";
        private static readonly string AUTHENTICATE = "WWW-Authenticate";
        private static readonly string COMPOSITE_CHALLENGE = "WL-Composite-Challenge";

        private static readonly string X_REQUESTED_WITH = "X-Requested-With";
        private static readonly string XML_HTTP_REQUEST = "XMLHttpRequest";
        private static readonly string AJAX_REQUEST = "isAjaxRequest";
        private static readonly string TRUE = "true";
        private static readonly string AUTHORIZATION = "Authorization";
        private static readonly string AUTHENTICATION_SUCCESS = "WL-Authentication-Success";

        private string requestURL = null;

        /// <summary>
        /// Maps each realm of the last challenge to its handler's answer, with null meaning the
        /// answer has not arrived yet. setExpectedAnswers fills it, submitAnswer and
        /// removeExpectedAnswer change it, and addExpectedAnswers empties it once it has built the
        /// Authorization header.
        /// </summary>
        private Dictionary<string, Object> wlAnswers = new Dictionary<string, Object>();

        internal IEnumerator enumerator { get; set; }
        internal WLRequest(WLRequestListener wlRequestListener, WLRequestOptions wlRequestOptions, WLConfig wlConfig)
        {
            config = wlConfig;
            requestListener = wlRequestListener;
            requestOptions = wlRequestOptions;
        }

        internal void makeRequest(String requestPath)
        {
            sendRequest(requestPath);
        }

        private void sendRequest(String requestPath)
        {
            // The query always ends with isAjaxRequest=true and a random x value, so each send,
            // including a resend, uses a different URL.
            String url = config.getAppURL() + requestPath + "?" + getQueryURL(requestOptions);
            requestURL = url;
            // Kept so resendRequest can send the same path again after a challenge is answered.
            this.requestPath = requestPath;
            WLUtils.LOG("Sending a request to " + url);
            postRequest = (HttpWebRequest)System.Net.WebRequest.Create(url);
            postRequest.Method = POST;
            // Option headers are copied after the config headers, so an option header with the
            // same name replaces the config value.
            addHeaders(config, postRequest);
            addExtraHeaders(postRequest);
            WLClient.getInstance().addGlobalHeadersToRequest(postRequest);
            // Adds the Authorization header only when every expected challenge answer has arrived.
            addExpectedAnswers(postRequest);

            // All requests share the static cookie container, so cookies set by the server are
            // reused on later requests.
            postRequest.CookieContainer = WLCookieManager.cookieContainer;
         
            // Cookies for the app URL are also joined into an explicit cookie header; cookies a=1
            // and b=2 give "a=1;b=2;".
            System.Net.CookieCollection cookieCollection = WLCookieManager.cookieContainer.GetCookies(new Uri(config.getAppURL()));
            String stringCookies = "";
            foreach (System.Net.Cookie c in cookieCollection)
            {
                stringCookies = stringCookies + c.Name + "=" + c.Value + ";";
            }
            if (stringCookies.Length > 0)
            {
                postRequest.Headers[COOKIE] = stringCookies;
                stringCookies = stringCookies.Substring(0, stringCookies.Length - 1);
            }

            // Sending happens asynchronously from here on, so sendRequest returns before any
            // reply, and outcomes reach requestListener on a callback thread.
            postRequest.BeginGetRequestStream(new AsyncCallback(requestCallback), postRequest);

        }
        private void requestCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
            try
            {
                // The stream is disposed without being written to, so the POST goes out with an
                // empty body; all data travels in the query string and headers.
                using (Stream postStream = request.EndGetRequestStream(asyncResult))
                {
                }
            }
            catch (System.Net.WebException webException)
            {
                // The server could not be reached.
                requestListener.onFailure(new WLFailResponse(WLErrorCode.UNRESPONSIVE_HOST, webException.Message, requestOptions));
                // Returning here ends the chain, so no response is requested after the body could
                // not be opened.
                return;
            }

            request.BeginGetResponse(new AsyncCallback(responseCallback), request);

        }
        private void responseCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
            HttpWebResponse response = null;

                try
                {
                    // EndGetResponse throws WebException for error statuses such as 401 and 403,
                    // so those replies are handled in the catch block below.
                    response = (HttpWebResponse)request.EndGetResponse(asyncResult);

                    string responseString;
                    System.IO.Stream webResponseStream = response.GetResponseStream();

                    StreamReader sr = new StreamReader(webResponseStream);
                    responseString = sr.ReadToEnd();
                    // Yields null when the text holds no braces or the JSON does not parse; the
                    // condition below allows for that.
                    JObject responseBody = WLUtils.parseResponseTextToJSON(responseString);

                    // A 200 or a body holding the authentication success key is reported as
                    // success; any other status that reaches here is reported as failure.
                    if (response.StatusCode == HttpStatusCode.OK || (responseBody != null && responseBody[AUTHENTICATION_SUCCESS] != null))
                    {
                        requestListener.onSuccess(new WLResponse(response, requestOptions, responseString));
                    }
                    else
                    {
                        requestListener.onFailure(new WLFailResponse(response, requestOptions, responseString));
                    }
                    webResponseStream.Close();
                    response.Close();
                }
                catch (System.Net.WebException webException)
                {
                    HttpWebResponse res = (HttpWebResponse)webException.Response;
                    if (res == null)
                    {
                        // No reply came: the server could not be reached, or the connection failed.
                        requestListener.onFailure(new WLFailResponse(WLErrorCode.UNRESPONSIVE_HOST, webException.Message, requestOptions));
                        return;
                    }
                    
                    WLUtils.LOG("Status code is " + res.StatusCode);
                    // Both 401 and 403 go to challenge checking; if that finds neither form, the
                    // listener is told of the failure.
                    if (res.StatusCode.Equals(HttpStatusCode.Unauthorized) || res.StatusCode.Equals(HttpStatusCode.Forbidden))
                    {
                        WLResponse wlResponse = new WLResponse(res, requestOptions);
                        if (!checkResponseForChallenges(wlResponse))
                        {
                            requestListener.onFailure(new WLFailResponse(wlResponse));
                        }
                    }
                    else
                    {
                        requestListener.onFailure(new WLFailResponse(res, requestOptions));
                    }
                    res.Close();
                }

              
        }

        /*
         * Returns true if a challenge was handled.
         */
        private bool checkResponseForChallenges(WLResponse response)
        {
            // Returns true for either recognized form even when the JSON inside it is malformed or
            // a realm has no handler; in those cases responseCallback does not report a failure.
            bool handledChallenge = false;
            if (isWl401(response))
            {
                JObject responseJSON = response.getResponseJSON();
                List<String> realms = new List<String>();

                try
                {
                    // Each property of the challenges object is one realm; a body
                    // {"challenges":{"r1":{...},"r2":{...}}} gives the realms r1 and r2.
                    JObject challenges = responseJSON.Value<JObject>(CHALLENGES);
                    JArray realmNames = new JArray(challenges.Properties().Select(p => p.Name).ToArray());
                    for (int i = 0; i < realmNames.Count; i++)
                    {
                        // trimDoubleQuotes removes any quote characters around each realm name
                        // before it is used as a key.
                        realms.Add(WLUtils.trimDoubleQuotes(realmNames[i].ToString()));
                    }

                    // Every realm is registered with a null answer before any handler starts. A
                    // handler that answers at once therefore does not trigger a resend while other
                    // realms are still pending.
                    setExpectedAnswers(realms);
                    foreach (String realm in realms)
                    {
                        JObject challenge = challenges.Value<JObject>(realm);

                        WLChallengeHandler handler = WLClient.getInstance().getWLChallengeHandler(realm);
                        if (handler == null)
                        {
                            // With no handler, this realm's answer stays null in wlAnswers, so
                            // resendIfNeeded never resends this request.
                            WLUtils.LOG("Application will exit, because unexpected challenge handler arrived while using realm " + realm + ". Register the challenge handler using registerChallengeHandler().");
                        }
                        else
                        {
                            handler.startHandleChallenge(this, challenge);
                        }
                    }

                } catch (JsonReaderException e) {
                    WLUtils.LOG("Wrong JSON arrived when processing a challenge in a 401 response. With " + e.Message, e);
                }

                handledChallenge = true;
            }
            else {
                if (isWl403(response)) {
                    JObject responseJSON = response.getResponseJSON();
                    try {
                        // A 403 body such as {"WL-Authentication-Failure":{"r1":{...}}} gives one
                        // failure object per realm, and each goes to that realm's handler.
                        JObject failures = responseJSON.Value<JObject>(AUTHENTICATION_FAILURE);
                        JArray realmNames = new JArray(failures.Properties().Select(p => p.Name).ToArray());
                        bool failedWithoutHandler = false;
                        for (int i = 0; i < realmNames.Count; i++) {
                            String realm = WLUtils.trimDoubleQuotes(realmNames[i].ToString());
                            JObject failure = failures.Value<JObject>(realm);
                            WLChallengeHandler handler = WLClient.getInstance().getWLChallengeHandler(realm);
                            if (handler != null) {
                                handler.handleFailure(failure);
                                handler.clearWaitingList();
                            } else {
                                failedWithoutHandler = true;
                            }
                        }
                        // One failure response is reported for all the realms without a handler.
                        if (failedWithoutHandler) {
                            // Only realms without a handler lead to this report; if every realm
                            // has a handler, the listener hears nothing here.
                            requestListener.onFailure(new WLFailResponse(response, requestOptions));
                        }
							
                    } catch (JsonReaderException e) {
                        WLUtils.LOG("Wrong JSON arrived when processing a challenge in a 403 response. with " + e.Message, e);
                    }

                    handledChallenge = true;
                } 
            }
            return handledChallenge;
        }

        /// <summary>
        /// getResponseJSON may throw JsonReaderException; it is logged, and the reply is then not
        /// treated as a 403 challenge.
        /// </summary>
        private bool isWl403 (WLResponse response) {

            // Up to Fenmeto 5.0.5 the webapp-framework returns a 401 for bad requests.
            // So we check that the response contains the Fenmeto authentication failure header.
            try {
                if (response.getStatus() == HttpStatusCode.Forbidden && response.getResponseJSON () != null && response.getResponseJSON()[AUTHENTICATION_FAILURE] != null) {
                    return true;
                }
            } catch (JsonReaderException e) {
                WLUtils.LOG(e.Message, e);
            }

            return false;
        }

        /// <summary>
        /// True only for a 401 whose WWW-Authenticate value is exactly WL-Composite-Challenge;
        /// calling Equals on the constant returns false for a missing header instead of throwing.
        /// </summary>
        private bool isWl401 (WLResponse response) {

            // A reply without the WWW-Authenticate header is no challenge.
            if (response.getStatus() == HttpStatusCode.Unauthorized && COMPOSITE_CHALLENGE.Equals(response.getHeaderValue(AUTHENTICATE))) {
                return true;
            }
            return false;
        }

        private void checkResponseForSuccesses (WLResponse response) {

        }

        private void addHeaders(WLConfig config, HttpWebRequest postRequest)
        {
            postRequest.Headers[X_REQUESTED_WITH] = XML_HTTP_REQUEST;
            // getApplicationVersion throws FenmetoException when wlAppVersion is missing; this
            // happens inside sendRequest, before any network call.
            postRequest.Headers[WLConfig.WL_X_VERSION_HEADER] = config.getApplicationVersion();
            postRequest.Headers["device"] = getDeviceInfoJSONString();
        }

        /// <summary>
        /// Builds a JSON object with model, os and id entries to send in the device header.
        /// </summary>
        internal static String getDeviceInfoJSONString()
        {
            JObject jsonObj = new JObject();
            JTokenWriter jsonModel = new JTokenWriter();
            jsonModel.WriteValue(DeviceStatus.DeviceManufacturer + " " + DeviceStatus.DeviceName); 
            jsonObj.Add("model", jsonModel.Token);
            jsonModel.WriteValue(Environment.OSVersion.Version.ToString()); 
            jsonObj.Add("os", jsonModel.Token);
            byte[] deviceId = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            jsonModel.WriteValue(Convert.ToBase64String(deviceId));
            jsonObj.Add("id", deviceId);
            String json = jsonObj.ToString();
            // The indented output of ToString is collapsed onto one line, because a header value
            // cannot contain line breaks.
            json = json.Replace("\n", "");
            json = json.Replace("\r", "");
            return json;
        }

        private void addExtraHeaders(HttpWebRequest postRequest)
        {
            System.Net.WebHeaderCollection headers = requestOptions.getHeaders();

            if (headers == null)
            {
                return;
            }

            // Each option header is written by name, so a later assignment replaces any header
            // with the same name already on the request.
            var keys = headers.AllKeys;
            for (var i = 0; i < keys.Length; i++)
            {
                postRequest.Headers[keys[i]] = headers[keys[i]];
            }
        }

        private string getQueryURL(WLRequestOptions requestOptions)
        {
            List<NameValuePair> parameters = new List<NameValuePair>();
            // Caller parameters come first, in the dictionary's enumeration order, followed by the
            // two fixed ones.
            if (requestOptions.getParameters() != null && requestOptions.getParameters().Count != 0)
            {
                var parmsKeys = requestOptions.getParameters().Keys;
                foreach (string key in parmsKeys)
                {
                    parameters.Add(new NameValuePair(key, requestOptions.getParameters()[key]));
                }
            }
            parameters.Add(new NameValuePair(AJAX_REQUEST, TRUE));
            // Next(0, 1000000) yields 0 to 999999. With one parameter id=7 the query becomes
            // "id=7&isAjaxRequest=true&x=412" for a draw of 412.
            parameters.Add(new NameValuePair("x", new Random().Next(0, 1000000).ToString()));
            return WLUtils.UrlEncode(parameters);
        }


        internal WLRequestOptions getOptions()
        {
            return requestOptions;
        }

        private void resendRequest()
        {

            // requestURL is set only in sendRequest, so null means this request was never sent.
            if (requestURL != null)
            {
                WLUtils.LOG("Inside resendRequest. Request URL is " + requestURL);
                // Resends the stored path. sendRequest rebuilds the URL with a new random x, and
                // addExpectedAnswers attaches the collected answers.
                sendRequest(requestPath);
            }
            else
            {
                WLUtils.LOG("resendRequest failed: requestURL is null.");
            }

        }
        private void setExpectedAnswers(List<String> realms)
        {
            foreach (String realm in realms)
            {
                wlAnswers.Add(realm, null);
            }
        }

        private void addExpectedAnswers(HttpWebRequest postRequest)
        {

            // With no expected answers, for example on a first send, the request goes out without
            // an Authorization header.
            if (wlAnswers.Count == 0)
            {
                return;
            }         

            JObject jsonChallengeAnswers = new JObject();
			foreach (KeyValuePair<string, Object> entry in wlAnswers)
			{
                string realm=entry.Key;
                Object answer=entry.Value;

                // Returning here leaves wlAnswers untouched and discards the partly built object,
                // so a later resend can build the full header.
                if (answer == null) {
                    //If not all those answers arrived yet then don't build the authorization header
                    return;
                }

				try
				{
					// Every answer must be a JToken; any other type makes the cast throw
					// InvalidCastException, which the JsonReaderException handler does not catch.
					jsonChallengeAnswers.Add(realm, (JToken) answer);
				}
				catch (JsonReaderException e)
				{
					WLUtils.LOG(e.Message, e);
					throw new Exception(e.Message);
				}
			}

			// Answers r1 {"u":"x"} and r2 {"p":1} give the compact header
			// {"r1":{"u":"x"},"r2":{"p":1}}.
			String authorizationHeader = jsonChallengeAnswers.ToString(Formatting.None);
            postRequest.Headers[AUTHORIZATION] = authorizationHeader;
            // Clearing prevents the same answers from being sent again on a later request, and
            // lets the next challenge register its realms afresh.
            wlAnswers.Clear();
        }

        private void resendIfNeeded () {

            // resend stays true when wlAnswers is empty, for example after removeExpectedAnswer
            // drops the last realm. The request is then resent without an Authorization header.
            bool resend = true;
            if (wlAnswers == null) {
                resend = true;
            } else {
                //read all the values
                foreach (Object val in wlAnswers.Values)
                {
                    if (val == null)
                    {
                        resend = false;
                        break;
                    }
                }
            }

            try {
                if( resend) {
                    resendRequest();
                }
            } catch (Exception e) {
                WLUtils.LOG("error :: " + e.StackTrace);
                requestListener.onFailure(new WLFailResponse(WLErrorCode.UNEXPECTED_ERROR, e.Message, requestOptions));
            }
        }

        /*
         * Removes the expected authentication answer for a given realm.
         * This is useful if an authentication handler would like to
         * handle several challenges (even for different realms) with one
         * request.
         */
        internal void removeExpectedAnswer (String realm) {
            // Removing a realm that is not present changes nothing, but the resend check still
            // runs.
            wlAnswers.Remove(realm);
            resendIfNeeded();
        }

        // Prepopulating all the expected answers. Only then we can build the authorization header
        internal void submitAnswer (String realm, Object answer) {
            // The indexer adds or overwrites, so an answer for a realm that was never expected is
            // stored and later sent in the header as well.
            wlAnswers[realm] = answer;
            resendIfNeeded();
        }
    }
}
