/*
 * Response to a procedure call whose JSON body decides, through its isSuccessful field, whether
 * the procedure itself succeeded. The body is parsed on first use from the text between the first
 * '{' and the last '}', and the result is cached.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
namespace IBM.Fenmeto {
  public class WLProcedureInvocationResult : WLResponse {

        private static readonly String JSON_KEY_IS_SUCCESSFUL = "isSuccessful";
        private JObject jsonResult;

        public WLProcedureInvocationResult(WLResponse response) : base(response){ }
        
        public Boolean isSuccessful() {
            // Stays false when the field is missing or the body can't be parsed as JSON.
            Boolean result = false;
            try {
                result = getResult().Value<Boolean>(JSON_KEY_IS_SUCCESSFUL);
            } catch (JsonReaderException) {}
            return result;
        }

        public JObject getResult() {
            if (jsonResult == null) {
                int initialBodyIndex = responseText.IndexOf("{");
                int finalBodyIndex = responseText.LastIndexOf("}") + 1;

                // Text without a brace pair is parsed whole, so it throws JsonReaderException.
                string jsonBody = initialBodyIndex == -1 || finalBodyIndex <= initialBodyIndex ? responseText
                                : responseText.Substring(initialBodyIndex, finalBodyIndex - initialBodyIndex);
                jsonResult = JObject.Parse(jsonBody);
            }
            return jsonResult;
        }

        public String toString() {
            // isSuccessful runs first in the concatenation and fills jsonResult, so the result
            // part is populated unless parsing failed.
            return "WLProcedureInvocationResult [isSuccessful=" 
                + isSuccessful() + ", result=" + jsonResult + "]";
        }
    }
}
