/*
 * Holds process-wide cookie state for requests: a shared CookieContainer and a separately stored
 * cookie string.
 */
using System.Net;

namespace IBM.Fenmeto {
    class WLCookieManager {

        private static readonly char[] COMMA = {','};
        private static readonly char[] SEMICOLON = { ';' };
        private static readonly char[] EQUALSIGN = { '=' };

        internal static CookieContainer cookieContainer = new CookieContainer();

        private static string cookieString;

        internal static string getCookieString() {
            return cookieString;

        }

        internal static void setCookieString(string cookieStr) {
            cookieString = cookieStr;
        }


        internal static void clearCookies() {
            // Assigns a new container instead of emptying the old one, so code holding the
            // previous reference keeps its cookies; the cookie string is left unchanged.
            cookieContainer = new CookieContainer();
        }
    }
}
