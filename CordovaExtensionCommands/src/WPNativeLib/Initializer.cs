/*
 * Copies each top-level child element of Resources/fenmeto.xml into application settings under the
 * key "wl." plus the element name, replacing any value already stored there. The work runs in the
 * constructor, and any load or parse error is only written to the debugger log.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using System.Diagnostics;

namespace WPNativeLib
{
    public class Initializer
    {
        public Initializer()
        {
            readingFenmetoConfiguration();
        }

        private void readingFenmetoConfiguration()
        {
            try
            {
                XElement xe = XElement.Load("Resources/fenmeto.xml");
                var elements = xe.Elements();

                foreach (XElement element in elements)
                {
                    // Two elements with the same name share one key, so the later element
                    // overwrites the earlier one.
                    if (IsolatedStorageSettings.ApplicationSettings.Contains("wl." + element.Name))
                    {
                        IsolatedStorageSettings.ApplicationSettings["wl." + element.Name] = element; 
                    }
                    else
                    {
                        IsolatedStorageSettings.ApplicationSettings.Add("wl." + element.Name, element);
                    }  
                }
            }
            catch (Exception e)
            {
                Debugger.Log(0, null, "Problem occurred while trying to read fenmeto.xml " + e.Message);
            }
        }
    }
}
