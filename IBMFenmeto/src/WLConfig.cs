/*
 * Reads the client settings from the wlclient.properties resource and builds the server URLs from
 * them. getWLConfig creates one shared instance on its first call. The constructor loads the
 * properties, so that first call throws FenmetoException if the resource is missing or cannot be
 * parsed. The getters for protocol, host, app id, version and environment throw FenmetoException
 * when their key is absent, while port and context return null. getAppURL builds on getRootURL,
 * and WLRequest uses it as the base of every request URL.
 */
using System;

namespace IBM.Fenmeto
{
    public class WLConfig
    {
		public static readonly string WL_CLIENT_PROPS_NAME = "wlclient.properties";

        public static readonly string WL_X_VERSION_HEADER = "x-wl-app-version";
        public static readonly String WL_APP_VERSION = "wlAppVersion";
        public static readonly String WL_APP_ID = "wlAppId";
        public static readonly String WL_SERVER_HOST = "wlServerHost";
        public static readonly String WL_SERVER_PROTOCOL = "wlServerProtocol";
        public static readonly String WL_SERVER_PORT = "wlServerPort";
        public static readonly String WL_SERVER_CONTEXT = "wlServerContext";
        public static readonly String WL_ENVIRONMENT = "wlEnvironment";

        private static WLConfig wlConfig = null;
        private Properties wlProperties;
        private WLMessages msg = WLMessages.getInstance();

        private WLConfig()
        {
            wlProperties = new Properties(WL_CLIENT_PROPS_NAME);
        }

        public static WLConfig getWLConfig()
        {
                // Created lazily on first use; later calls return the same instance and never
                // reload the file.
                if (wlConfig == null)
                {
                    wlConfig = new WLConfig();
                }
            
            return wlConfig;
        }

        public string getProtocol()
        {
            if (wlProperties.get(WL_SERVER_PROTOCOL) == null)
            {
                throw new FenmetoException(msg.getMessage("WLConfig.WL_SERVER_PROTOCOL_NOT_FOUND"));
            }

            return wlProperties.get(WL_SERVER_PROTOCOL);
        }

        public string getHost()
        {
            if (wlProperties.get(WL_SERVER_HOST) == null)
            {
                throw new FenmetoException(msg.getMessage("WLConfig.WLHOST_NOT_FOUND"));
            }
            
            return wlProperties.get(WL_SERVER_HOST);
        }

        public string getPort()
        {
            return wlProperties.get(WL_SERVER_PORT);
        }

        public string getContext()
        {
            return wlProperties.get(WL_SERVER_CONTEXT);
        }

        public string getAppId()
        {
            if (wlProperties.get(WL_APP_ID) == null)
            {
                throw new FenmetoException(msg.getMessage("WLConfig.WL_APP_ID_NOT_FOUND"));
            }
            
            return wlProperties.get(WL_APP_ID);
        }

        public string getApplicationVersion()
        {
            if (wlProperties.get(WL_APP_VERSION) == null)
            {
                throw new FenmetoException(msg.getMessage("WLConfig.WL_APP_VERSION_NOT_FOUND_NOT_FOUND"));
            }

            return wlProperties.get(WL_APP_VERSION);
        }

        public string getEnvironment()
        {
            if (wlProperties.get(WL_ENVIRONMENT) == null)
            {
                throw new FenmetoException(msg.getMessage("WLConfig.WL_ENVIRONMENT_NOT_FOUND"));
            }
            
            return wlProperties.get(WL_ENVIRONMENT);
        }

        public string getRootURL()
        {
            // getProtocol throws when the key is missing, so the "http" fallback applies only when
            // the value is present but blank or whitespace.
            String pathProtocol = (string.IsNullOrWhiteSpace(getProtocol())) ? "http" : getProtocol();
            // A port of "9080" becomes ":9080"; a missing or empty port adds nothing, leaving the
            // scheme's default port.
            String pathPort = string.IsNullOrEmpty(getPort()) ? "" : ":" + getPort();
            // A context of exactly "/" is dropped like an empty one, so it cannot leave a lone
            // slash after the host.
            String pathContext = (string.IsNullOrEmpty(getContext()) || getContext().CompareTo("/") == 0) ? "" : getContext();
            if (getHost() == null)
            {
                throw new FenmetoException(msg.getMessage("WLConfig.WLHOST_NOT_FOUND"));
            }
            String rootURL = pathProtocol + "://" + getHost() + pathPort + pathContext;
            // Only one trailing slash is removed, so a context such as "/ctx//" still leaves one.
            if (rootURL.EndsWith("/"))
            {
                rootURL = rootURL.Substring(0, rootURL.Length - 1);
            }
            
            return rootURL;
        }

        public string getAppURL()
        {
            try
            {
                return getRootURL() + "/apps/services/api/" + getAppId() + "/" + getEnvironment() + "/";
            }
            catch (UriFormatException e)
            {
                throw new FenmetoException(e);
            }
        }
    }
}
