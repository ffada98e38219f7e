using System;
using System.Collections.Generic;
using System.Net;

using Newtonsoft.Json.Linq;

namespace IBM.Fenmeto
{
    internal class WLUtils
    {
        private static readonly char DOUBLEQUOTES = '"';

        // urlEncodes a list of name/value pairs.
        internal static string UrlEncode(List<NameValuePair> parms)
        {
            String tmp = "";
            string AMPERSAND = "&";
            string EQUALS = "=";
            IEnumerator<NameValuePair> it = parms.GetEnumerator();
            // Only the values are URL-encoded; names are written as given, so a name containing
            // "&" or "=" corrupts the query.
            for (bool first=true; it.MoveNext(); first = false)
            {
                if ( first==false ) tmp += AMPERSAND;
                NameValuePair pair=it.Current;
                tmp = tmp + (pair.Name) + EQUALS + HttpUtility.UrlEncode(pair.Value);
            }
            return tmp;
        }

        internal static  string trimDoubleQuotes(string str) {
            return str.Trim(new Char[] {DOUBLEQUOTES});
        }
        
        internal static void LOG ( string str )
        {
        }

        internal static void LOG(String str, Exception e)
        {
        }

        internal static JObject parseResponseTextToJSON(string responseText)
        {
            //Content can either be a pure JSON, or an html with <textarea> element that holds the JSON. In this case we
            // take the JSON from here

            //this part of code is basically "cutting the tags" of a possible HTML text
            int indStart = responseText.IndexOf('{');
            int indEnd = responseText.LastIndexOf('}') + 1;
            // Returns null when there is no brace pair or parsing fails, so callers must handle a
            // null body.
            if (indStart == -1 || indEnd <= indStart)
            { //no json was found
                return null;
            }
            string jsonText = responseText.Substring(indStart, indEnd - indStart);
            LOG(jsonText);
            try
            {
                return JObject.Parse(jsonText);
            }
            catch (Exception e)
            {
                LOG("Could not read JSON from response with text " + jsonText, e);
                return null;
            }
        }
    }
}
