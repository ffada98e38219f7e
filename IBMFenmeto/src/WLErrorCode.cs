/*
 * Enumeration-style set of named error codes with descriptions. It also offers lookup by name, and
 * that lookup accepts names outside the set; WLFailResponse maps the server's errorCode string
 * through valueOf.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IBM.Fenmeto {
    public class WLErrorCode {

        public static readonly WLErrorCode UNEXPECTED_ERROR = new WLErrorCode("UNEXPECTED_ERROR", "Unexpected errorCode occurred. Please try again.");
        public static readonly WLErrorCode REQUEST_TIMEOUT = new WLErrorCode("REQUEST_TIMEOUT", "Request timed out.");
        public static readonly WLErrorCode UNRESPONSIVE_HOST = new WLErrorCode("UNRESPONSIVE_HOST", "The service is currently not available.");
        public static readonly WLErrorCode PROCEDURE_ERROR = new WLErrorCode("PROCEDURE_ERROR", "Procedure invocation errorCode.");
        public static readonly WLErrorCode PROCEDURE_PROTECTED_ERROR = new WLErrorCode("PROCEDURE_PROTECTED_ERROR", "Procedure is protected.");
        public static readonly WLErrorCode APP_VERSION_ACCESS_DENIAL = new WLErrorCode("APP_VERSION_ACCESS_DENIAL", "Application version denied.");
        public static readonly WLErrorCode APP_VERSION_ACCESS_NOTIFY = new WLErrorCode("APP_VERSION_ACCESS_NOTIFY", "Notify application version changed.");

        private readonly String description;
        private readonly String name;
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// all seven instances and this dictionary exist by the time the constructor fills it.
        /// </summary>
        private static Dictionary<String, WLErrorCode> errorCodes = new Dictionary<string, WLErrorCode>();

        static WLErrorCode() {
            errorCodes.Add("UNEXPECTED_ERROR", UNEXPECTED_ERROR);
            errorCodes.Add("REQUEST_TIMEOUT", REQUEST_TIMEOUT);
            errorCodes.Add("UNRESPONSIVE_HOST", UNRESPONSIVE_HOST);
            errorCodes.Add("PROCEDURE_ERROR", PROCEDURE_ERROR);
            errorCodes.Add("PROCEDURE_PROTECTED_ERROR", PROCEDURE_PROTECTED_ERROR);
            errorCodes.Add("APP_VERSION_ACCESS_DENIAL", APP_VERSION_ACCESS_DENIAL);
            errorCodes.Add("APP_VERSION_ACCESS_NOTIFY", APP_VERSION_ACCESS_NOTIFY);
        }

        private WLErrorCode(String name, String description) {
            this.description = description;
            this.name = name;
        }

        public String getDescription() {
            return description;
        }

        public static WLErrorCode valueOf(String errorCode) {
            // A known name returns the shared instance, so reference comparison with the static
            // fields works. An unknown name such as "FOO" yields a new instance whose toString is
            // "FOO" and whose description is empty, and two such lookups return different objects.
            if (errorCodes.Keys.Contains(errorCode)) {
                return errorCodes[errorCode];
            } else {
                return new WLErrorCode(errorCode, "");
            }
        }

        /// <summary>
        /// Named toString, so it doesn't override Object.ToString; concatenating a WLErrorCode
        /// shows the type name, and callers must call this method to get the code's name.
        /// </summary>
        public String toString() {
            return name;
        }
    }
}
