/*
 * Holds the outcome of an HTTP request: status, headers, body text, the JSON taken from that text,
 * and the request options that carry the listener and invocation context. The constructors either
 * copy another response, read the body from an HttpWebResponse, or take the values directly.
 * responseTextToJSON never throws on bad JSON and leaves responseJSON null instead. The failure
 * and procedure-result subclasses build on these fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace IBM.Fenmeto {
    public class WLResponse {

        protected HttpStatusCode status;
        protected WLRequestOptions requestOptions;
        protected String responseText;
        protected JObject responseJSON;
        protected WebHeaderCollection headers;
        internal HttpWebResponse httpWebResponse;

        public WLResponse(WLResponse response){
            // Copies references, so the copy shares the options object and parsed JSON with the
            // source; changing the invocation context through one response shows in both.
            status = response.status;
            requestOptions = response.requestOptions;
            responseText = response.responseText;
            responseJSON = response.responseJSON;
            httpWebResponse = response.httpWebResponse;
            headers = response.headers;
        }

        /// <summary>
        /// Doesn't parse responseText, so responseJSON stays null and httpWebResponse and headers
        /// stay unset.
        /// </summary>
        public WLResponse(HttpStatusCode status, String responseText, WLRequestOptions requestOptions) 
        {
            this.status = status;
            this.requestOptions = requestOptions;
            this.responseText = responseText;
        }

        public WLResponse(HttpWebResponse webResponse, WLRequestOptions options) {
            
            // Reads the whole body stream into responseText before parsing it, so the stream is
            // consumed here.
            Stream streamResponse = webResponse.GetResponseStream();
            StreamReader readStream = new StreamReader(streamResponse);
            status = webResponse.StatusCode;
            responseText = readStream.ReadToEnd();
            headers = webResponse.Headers;
            httpWebResponse = webResponse;
            responseTextToJSON(responseText);
            requestOptions = options;
        }

        public WLResponse(HttpWebResponse webResponse, WLRequestOptions options, String responseTxt){
            status = webResponse.StatusCode;
            responseText = responseTxt;
            headers = webResponse.Headers;
            httpWebResponse = webResponse;
            responseTextToJSON(responseText);
            requestOptions = options;
        }   


        public WLResponse(HttpStatusCode status, String responseText, WLRequestOptions requestOptions, WebHeaderCollection headers) {
            this.status = status;
            this.requestOptions = requestOptions;
            this.responseText = responseText;
            this.headers = headers;
        }

        public WLResponse(HttpStatusCode status, String responseText, JObject responseJSON, WLRequestOptions requestOptions) 
        {
            this.status = status;
            this.requestOptions = requestOptions;
            this.responseText = responseText;
            this.responseJSON = responseJSON;
        }

        public HttpStatusCode getStatus() {
            return status;
        }

        public String getResponseText() {
            return responseText;
        }

        public object getInvocationContext() {
            // Requires non-null request options.
            return requestOptions.getInvocationContext();
        }

        public void setInvocationContext(Object invocationContext) {
            requestOptions.setInvocationContext(invocationContext);
        }

        public JObject getResponseJSON() {
            return responseJSON;
        }

        public WLRequestOptions getOptions() {
            return requestOptions;
        }

        private void setOptions(WLRequestOptions wlOptions) {
            requestOptions = wlOptions;
        }

        public String getHeaderValue(String headerName) {
            if (headers == null) {
                return null;
            }
            String[] allHeadersKeys = headers.AllKeys;

            // The existence check must match a key in AllKeys exactly, including its case.
            Boolean headerExists = allHeadersKeys.Contains(headerName);
            if (!headerExists) {
                return null;
            }
            return headers[headerName];
        }
                
        protected void responseTextToJSON(String responseText) 
        {
            // Keeps the span from the first '{' to the last '}': for x{"a":1}y the indices are 1
            // and 8, giving {"a":1}. Text with no '{', or whose last '}' comes before the first
            // '{', yields null.
            int initialBodyIndex = responseText.IndexOf('{');
            int finalBodyIndex = responseText.LastIndexOf('}') + 1;

            if ((initialBodyIndex == -1) || (finalBodyIndex <= initialBodyIndex)) {
                    responseJSON = null;
                    return;
            }

            string jsonBody = responseText.Substring(
                            initialBodyIndex, finalBodyIndex - initialBodyIndex);

            WLUtils.LOG(jsonBody);
            try
            {
            // Parse failures are logged and leave responseJSON null instead of propagating.
            responseJSON = JObject.Parse(jsonBody);
            }
            catch(Exception e)
            {
                WLUtils.LOG("Response from Fenmeto server failed because could not read JSON from response with text " + jsonBody, e);
                responseJSON = null;
            }
        }

        public override string ToString() {
            return "WLResponse [invocationContext=" + requestOptions.getInvocationContext() 
                + ", responseText=" + responseText 
                + ", responseJSON=" + responseJSON 
                + ", status=" + status + "]";
        }
    }

}
