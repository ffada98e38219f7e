/*
 * Loads localized messages from the embedded messages.properties resource into a static map once,
 * on the first getInstance, and then looks them up by key.
 */
using System.Collections.Generic;
using System.Resources;

namespace IBM.Fenmeto {
    class WLMessages {
      private WLMessages(){
        foreach (var line in IBM.Fenmeto.Resource.messages_properties.Split('\n'))
        {
          if(!string.IsNullOrWhiteSpace(line) && !line.StartsWith(HASH)){
            // Only the text between the first and second '=' becomes the value, so "a=b=c" maps a
            // to b. Keys and values aren't trimmed, and a repeated key makes Dictionary.Add throw.
            string[] keyvalue = line.Split('=');
          
            if (keyvalue.Length >= 2) {
                messages.Add(keyvalue[0], keyvalue[1]);
            }
          }
        }
      }

      private static readonly string HASH = "#";
      private static WLMessages instance = null;
      private static Dictionary<string, string> messages = new Dictionary<string,string>();

      internal static WLMessages getInstance(){
        if(instance == null){
          instance = new WLMessages();
        }
        return instance;
      }

      internal string getMessage(string key){
          try {
              return messages[key];
          } catch (KeyNotFoundException){
              // A missing key returns the key itself, so callers still get a printable string.
              return key;
          }
      }

    }
}
