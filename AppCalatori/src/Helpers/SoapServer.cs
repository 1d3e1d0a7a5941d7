/*
 * Calls a named server-side class method over HTTP GET and hands back its text result.
 * Connectivity is checked first. A preliminary request is sent, then the method call itself. Every
 * outcome, including exceptions, is folded into a ServerResult whose IsError flag says whether
 * Result holds data or an error message.
 */
using AppCalatori.Resx;
using Plugin.Connectivity;
using RestSharp;
using System;
using System.ServiceModel;
using System.Xml.Linq;

namespace AppCalatori.Helpers
{
    class SoapServer
    {
        /// <summary>
        /// Never throws to the caller. Result is the root element's text on success, or an error
        /// message otherwise.
        /// </summary>
        public static ServerResult ClassMethod(string strClass, string strMethod, string strParams)
        {
            ServerResult Rez = new ServerResult();
            try
            {
                // When offline, no request is sent and the localized NoInternet text is returned
                // as the error.
                if (CrossConnectivity.Current.IsConnected)
                {
                    RestClient client = new RestClient("http://mobile-gateway.example:52773/csp/dm/Mobile.MainClass.cls?IRISUsername=<username>&IRISPassword=<password>");
                    RestRequest Request = new RestRequest(Method.GET);
                    // Only the call is made; its response is not read.
                    client.Execute(Request);

                    // Each argument is percent-encoded, and null becomes an empty string, so & or
                    // = inside a value cannot split the query; for example "a b" is sent as a%20b.
                    RestClient clientcm = new RestClient("http://mobile-gateway.example:52773/csp/dm/Mobile.MainClass.cls?soap_method=CM&UserName=xxx&Password=yyy" +
                        "&strClass=" + Uri.EscapeDataString(strClass ?? string.Empty) +
                        "&strMethod=" + Uri.EscapeDataString(strMethod ?? string.Empty) +
                        "&propp=" + Uri.EscapeDataString(strParams ?? string.Empty));
                    RestRequest requestcm = new RestRequest(Method.GET);
                    var responsecm = clientcm.Execute(requestcm);

                    // A failed call returns its response body as the error text.
                    if (responsecm.IsSuccessful)
                    {
                        if (strMethod != "VerificCalator")
                        {
                            // Root.Value joins all text inside the root element, so nested markup
                            // is flattened into one string.
                            XDocument SoapXML = XDocument.Parse(responsecm.Content);
                            Rez.IsError = false;
                            Rez.Result = SoapXML.Root.Value;
                        }
                        else
                        {
                            // Anything before the first <?xml is dropped before parsing; if it is
                            // absent, IndexOf gives -1, Substring throws, and the catch below
                            // handles it.
                            XDocument SoapXML = XDocument.Parse(responsecm.Content.Substring(responsecm.Content.IndexOf("<?xml")));
                            Rez.IsError = false;
                            Rez.Result = SoapXML.Root.Value;
                        }
                    }
                    else
                    {
                        Rez.IsError = true;
                        Rez.Result = "Server error: " + responsecm.Content;
                    }
                }
                else
                {
                    Rez.IsError = true;
                    Rez.Result = AppResources.NoInternet;
                }
                return Rez;
            }
            catch (Exception ex)
            {
                // Message plus stack trace become the Result text, so parse and network failures
                // reach the caller as data.
                Rez.IsError = true;
                Rez.Result = ex.Message + " --- " + ex.StackTrace;
                return Rez;
            }
        }
    }
}
