using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using Uri = System.Uri;

/*
 * This class abstracts the way the properties are stored in the file.
 * Currently the stores in properties format, but this could be replaced
 *  by the other formats, for example XML.
 */
namespace IBM.Fenmeto
{
    /// <summary>
    /// Key=value settings read once from a bundled resource file into a dictionary.
    /// </summary>
    class Properties
    {

        private static string HASH = "#";
        private StreamReader fileStream = null;
        private Dictionary<string, string> values = null;
        private WLMessages msg = WLMessages.getInstance();
        

        /*
         * Creates a Properties class.
         * filename - the filename that contains the properties.
         * 
         * Throws exception if the file does not exists.
         */
        internal Properties(string filename)
        {
            try
            {
                StreamResourceInfo fileInfo = Application.GetResourceStream(new Uri(filename, UriKind.Relative));
                values = new Dictionary<string, string>();
                if (fileInfo == null)
                {
                    throw new FenmetoException(msg.getMessage("Properties.WLCLIENT_ERROR"));
                }
                using (fileStream = new System.IO.StreamReader(fileInfo.Stream))
                {
                    loadProperties();
                }
            }
            catch (Exception e)
            {
                // Every failure, including a missing resource, is rewrapped with the same
                // WLCLIENT_ERROR message, and the original is kept as the inner exception.
                throw new FenmetoException(msg.getMessage("Properties.WLCLIENT_ERROR"), e);
            }
        }

        /*
         * Get the property according the property name.
         * return null when not found.
         * 
         */
        internal string get(string propertyName)
        {
			try {
			    return values[propertyName];
				
			} catch(KeyNotFoundException) {
				return null;
			}
        }
  

        private void loadProperties()
        {
            try
            {
                string strLine = "";
                while ((strLine = fileStream.ReadLine ()) != null) {
                    //Ignore comment lines
                    if (strLine.StartsWith(HASH)) {
                        continue;
                    }

                    // Splits on the first "=" only, so "k=a=b" stores "a=b".
                    string[] parts = strLine.Split(new char[] { '=' }, 2);
                    if (parts.Length >= 2) { // Ignore invalid properties
                        parts[0] = parts[0].Trim();
                        parts[1] = parts[1].Trim();
                        // A repeated key throws, and the whole load fails with the parse error.
                        values.Add(parts[0], parts[1]);
                    }
                }
            }
            catch (Exception e)
            {
                throw new FenmetoException(msg.getMessage("Properties.WLCLIENT_PARSE_ERROR"), e);
            }
        }
    }
}
