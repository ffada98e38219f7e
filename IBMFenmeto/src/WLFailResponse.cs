/*
 * Represents a failed request, carrying an error code and message taken from the body's errorCode
 * and errorMsg fields, or a default when those are absent. Most constructors copy or read the HTTP
 * data through WLResponse and then call parseErrorFromResponse. The constructor that takes an
 * explicit code instead builds a status-500 response with empty text and skips parsing.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto {
    public class WLFailResponse : WLResponse {


        private static readonly String JSON_KEY_ERROR_MSG = "errorMsg";
        private static readonly String JSON_KEY_ERROR_CODE = "errorCode";

        protected WLErrorCode errorCode;
        protected String errorMsg;
        private JObject jsonResponse;

        /// <summary>
        /// Copies the other response's fields and re-derives errorCode and errorMsg from its
        /// already-built JSON, so any code set on the source afterwards isn't carried over.
        /// </summary>
        public WLFailResponse(WLResponse wlResponse) : base(wlResponse) {
            parseErrorFromResponse();
        }

        public WLFailResponse(HttpWebResponse webResponse, WLRequestOptions options) : base(webResponse, options){
            status = webResponse.StatusCode;
            headers = webResponse.Headers;
            httpWebResponse = webResponse;
            responseTextToJSON(responseText);
            requestOptions = options;
            parseErrorFromResponse();
        }

        public WLFailResponse(WLResponse response, WLRequestOptions options) : base(response) {
            status = response.getStatus();
            responseText = response.getResponseText();
            // response.httpWebResponse must be non-null here, since its headers are read.
            headers = response.httpWebResponse.Headers;
            httpWebResponse = response.httpWebResponse;
            responseTextToJSON(responseText);
            requestOptions = options;
            parseErrorFromResponse();
        }

        public WLFailResponse(HttpWebResponse webResponse, WLRequestOptions options, String responseTxt) : base(webResponse, options, responseTxt){
            status = webResponse.StatusCode;
            responseText = responseTxt;
            headers = webResponse.Headers;
            httpWebResponse = webResponse;
            responseTextToJSON(responseText);
            requestOptions = options;
            parseErrorFromResponse();
        }

        /// <summary>
        /// Status is 500 with empty text and parsing is skipped, so the given code and message
        /// stand exactly as passed.
        /// </summary>
        public WLFailResponse(WLErrorCode errorCode, String errorMsg, WLRequestOptions requestOptions) : base(HttpStatusCode.InternalServerError, "", requestOptions) {
            setErrorCode(errorCode);
            setErrorMsg(errorMsg);
        }

        public WLErrorCode getErrorCode() {
            return errorCode;
        }

        public void setErrorCode(WLErrorCode errorCode) {
            this.errorCode = errorCode;
        }

        public String getErrorMsg() {
            if (errorMsg == null) {
                // Falls back on the code's description, which is empty for codes unknown to
                // WLErrorCode.
                return errorCode.getDescription();
            } else {
                return errorMsg;
            }
        }

        public void setErrorMsg(String errorMsg) {
            this.errorMsg = errorMsg;
        }

        private void parseErrorFromResponse() {
            // Starts at UNEXPECTED_ERROR, which remains when the text is empty, when no JSON could
            // be built, or when the JSON has no errorCode field.
            errorCode = WLErrorCode.UNEXPECTED_ERROR;
            if (getResponseText() != null && getResponseText().Length > 0) {
                try {
                    jsonResponse = getResponseJSON();
                    if (jsonResponse != null && jsonResponse[JSON_KEY_ERROR_CODE] != null) {
                        errorCode = WLErrorCode.valueOf(jsonResponse.Value<String>(JSON_KEY_ERROR_CODE));
                        // errorMsg stays null if the body lacks that field, and getErrorMsg then
                        // returns the code's description.
                        errorMsg = jsonResponse.Value<String>(JSON_KEY_ERROR_MSG);
                    }
                } catch (JsonReaderException) {
                    errorCode = WLErrorCode.UNEXPECTED_ERROR;
                    // HttpStatusCode compares by numeric value: 503 gives UNRESPONSIVE_HOST, 408
                    // or 429 give REQUEST_TIMEOUT, and 404 keeps UNEXPECTED_ERROR.
                    if (getStatus() >= HttpStatusCode.InternalServerError) { //status code >= 500
                        errorCode = WLErrorCode.UNRESPONSIVE_HOST;
                    } else if (getStatus() >= HttpStatusCode.RequestTimeout) { //status code >= 408
                        errorCode = WLErrorCode.REQUEST_TIMEOUT;
                    }
                }
            }
        }

        public override string ToString() {
            // Shows the raw errorMsg field, which can be null even when getErrorMsg returns a
            // description.
            return base.ToString() + " WLFailResponse [errorMsg=" + errorMsg + ", errorCode=" + errorCode.toString() + "]";
        }

    }
}
