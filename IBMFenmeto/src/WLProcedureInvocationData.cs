/*
 * Describes one adapter procedure call and flattens it into the string request parameters that
 * invokeProcedure adds to its options.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace IBM.Fenmeto {
    public class WLProcedureInvocationData {

        private static readonly String ADAPTER = "adapter";
        private static readonly String PROCEDURE = "procedure";
        private static readonly String PARAMETERS = "parameters";

        private object[] parameters;
        private String adapter;
        private String procedure;

        public WLProcedureInvocationData(String adapter, String procedure) {
            this.adapter = adapter;
            this.procedure = procedure;
        }

        public void setParameters(object[] parameters) {
            this.parameters = parameters;
        }

        public Dictionary<String, String> getInvocationDataMap() {
            // Builds a fresh map on each call with adapter, procedure and parameters, where
            // parameters is JSON array text. Null parameters give an empty array, and {1, "a"}
            // gives an indented array holding 1 and "a". A null adapter or procedure is stored as
            // a null value.
            Dictionary<String, String> map = new Dictionary<String, String>();
            JArray parametersJSON = new JArray();
            if (parameters != null) {
                for (int i = 0; i < parameters.Length; i++) {
                    try {
                        parametersJSON.Add(parameters[i]);
                    } catch (JsonWriterException e) {
                        // Only the message of the JsonWriterException is kept in the rethrown
                        // exception.
                        throw new Exception(e.Message);
                    }
                }
            }
            map.Add(ADAPTER, adapter);
            map.Add(PROCEDURE, procedure);
            map.Add(PARAMETERS, parametersJSON.ToString());

            return map;
        }
    }
}
