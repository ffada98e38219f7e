/*
 * Holds per-request settings that are read while a call is built: query parameters, extra headers,
 * a response listener, an invocation context and a flag for requests made from a challenge.
 * WLRequest's getQueryURL turns the parameters into the query string, and addExtraHeaders copies
 * the headers onto the outgoing request.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace IBM.Fenmeto
{
    public class WLRequestOptions
    {
        public WLRequestOptions() { }

        private Dictionary<string, string> parameters = new Dictionary<string, string>();
        private WLResponseListener responseListener = null;
        private WebHeaderCollection headers = new WebHeaderCollection();
        private Object invocationContext = null;
        private bool fromChallenge = false;

        /*
         * Get the context is has been set for the Request API
         * 
         */
        public Object getInvocationContext() {
            return invocationContext;
        }

        /*
         * Set a context to be returned in the WLReponse
         * 
         */
        public void setInvocationContext(Object invocationContext) {
            this.invocationContext = invocationContext;
        }

        public void addParameter(string name, string value)
        {
            // Add throws ArgumentException for a name already present, unlike addParameters, which
            // overwrites.
            parameters.Add(name, value);
        }

        public string getParameter(string name)
        {
            if (parameters == null)
            {
                return "";
            }
            // The indexer throws KeyNotFoundException for a name that was never added.
            return parameters[name];
        }

        public Dictionary<string, string> getParameters()
        {
            return parameters;
        }

        public void addParameters(Dictionary<string, string> parameters)
        {
            foreach (KeyValuePair<string, string> entry in parameters)
            {
                // Existing names are overwritten: a=1 followed by addParameters({a:2}) leaves a=2.
                this.parameters[entry.Key] = entry.Value;
            }
        }

        public WLResponseListener getResponseListener()
        {
            return responseListener;
        }

        public void setResponseListener(WLResponseListener responseListener)
        {
            this.responseListener = responseListener;
        }

        public void addHeader(String name, String value)
        {
            // The indexer replaces any existing header with the same name.
            headers[name]=value;
        }

        public void setHeaders(WebHeaderCollection extraHeaders)
        {
            // The collection is replaced, not merged. After a null argument addExtraHeaders adds
            // no option headers, and addHeader throws NullReferenceException.
            headers = extraHeaders;
        }

        public WebHeaderCollection getHeaders()
        {
                return this.headers;
        }

        internal bool isFromChallenge()
        {
            return fromChallenge;
        }

        internal void setFromChallenge(bool flag)
        {
            fromChallenge = flag;
        }
    }
}
