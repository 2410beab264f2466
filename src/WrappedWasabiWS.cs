/*
 * Wraps the Wasabi SOAP client so each outgoing request gets a rewritten user agent and each
 * response's declared length is added to a byte counter. The counter is static, so all instances
 * share it, and both its reads and updates lock on syncLock.
 */
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using MeldaRix.Services.WasabiWS;

namespace MeldaRix.Services {
    [System.Web.Services.WebServiceBindingAttribute(Name="Wasabi", Namespace="http://meldarix.com/wasabi/1.0")]
    public class WrappedWasabiWS : Wasabi {
        public static string WasabiAppName = "Wasabi";
        private static long _totalBytesReceived = 0;
        public static object syncLock = new Object();

        public static long TotalBytesReceived {
            get {
                lock (syncLock) {
                    return _totalBytesReceived;
                }
            }
        }

        protected override WebRequest GetWebRequest(Uri uri) {
            HttpWebRequest httpWebRequest = (HttpWebRequest)base.GetWebRequest(uri);

            // set user agent
            try {
                // Only the "MSIE 6.0" token is swapped; if the agent is null, the request keeps
                // its agent unchanged.
                httpWebRequest.UserAgent = httpWebRequest.UserAgent.Replace("MSIE 6.0", "MeldaRixWasabi/" + WasabiAppName);
            } catch {
            }

            return httpWebRequest;
        }

        protected override WebResponse GetWebResponse(WebRequest request) {
            HttpWebResponse httpWebResponse = (HttpWebResponse)base.GetWebResponse(request);
            try {
                lock (syncLock) {
                    // ContentLength is -1 when no length is sent, so such responses add nothing.
                    if (httpWebResponse.ContentLength > 0) {
                        _totalBytesReceived += httpWebResponse.ContentLength;
                    }
                }
            } catch {
            }

            return httpWebResponse;
        }
    }
}
