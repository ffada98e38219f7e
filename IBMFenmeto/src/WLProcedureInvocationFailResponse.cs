/*
 * Failure response for a procedure call that can also read the procedure's own error list from the
 * body. It is built either from a raw response whose body reported failure, or from a transport
 * failure whose code and message it copies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IBM.Fenmeto {
    public class WLProcedureInvocationFailResponse : WLFailResponse {
        private static readonly String JSON_KEY_ERROR_MESSAGES = "errors";
        private JObject jsonResult;

        public WLProcedureInvocationFailResponse(WLResponse response) : base(response) {}

        public WLProcedureInvocationFailResponse(WLFailResponse response) : base(response) {
            setErrorCode(response.getErrorCode());
            setErrorMsg(response.getErrorMsg());
        }

        public List<String> getProcedureInvocationErrors() {
            List<String> errors = new List<String>();
            try {
                // Parse errors from getResult are caught below, so bad JSON yields an empty list;
                // for "errors":["a","b"] the list holds a and b.
                if (getResult() != null && getResult()[JSON_KEY_ERROR_MESSAGES] != null) {
                    errors = new JToken[] { getResult()[JSON_KEY_ERROR_MESSAGES] }.Values<String>().ToList<String>();
                }
            } catch (JsonReaderException) {}

            return errors;
        }

        public JObject getResult() {
            // Parses once and caches the object; null or empty text returns null, and a body that
            // isn't valid JSON throws JsonReaderException from here.
            if (jsonResult == null && responseText != null && responseText.Length > 0) {
                int initialBodyIndex = responseText.IndexOf("{");
                // Text without a brace pair is parsed whole, so it throws JsonReaderException.
                String errorBody = initialBodyIndex == -1 || responseText.LastIndexOf("}") < initialBodyIndex ? responseText
                    : responseText.Substring(initialBodyIndex, responseText.LastIndexOf("}") + 1 - initialBodyIndex);
                jsonResult = JObject.Parse(errorBody);
            }
            return jsonResult;
        }

        public JObject getJSONResult() {
            return getResult();
        }
    }
}
