/*
 * Wraps every call the app makes to its two REST back ends. Each call builds a RestSharp request,
 * runs it synchronously with a 20-second timeout and turns the reply into a value callers can
 * test. MethodGet and MethodPost append a class name and an optional query string to one base
 * address and report through ServerResult, where IsError must be checked before Result is used.
 * The Colectarie methods append an endpoint name to linkREST, send objects as JSON bodies and map
 * any failure to null, an empty object or 0 instead of throwing. No state is shared between calls
 * except linkREST, which the static constructor fixes once.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net.Http;

namespace AppCalatori.Helpers
{
    class APIAlritec
    {
        /// <summary>
        /// Base of the Colectarie endpoints. Endpoint names such as "login/" or "verificaSofer" are
        /// appended directly after it with no separator, so it has to end in a slash.
        /// </summary>
        static string linkREST = "http://203.0.113.10:52773/csp/dm/rest/";
        /// <summary>
        /// Runs once, before the first use of any member, so every Colectarie call builds on the
        /// address returned by Constants.AdresaServer rather than on the literal above.
        /// </summary>
        static APIAlritec()
        {
            linkREST = Constants.AdresaServer(linkREST);
        }
        /// <summary>
        /// The URL is the base, then strClass, then the fixed appid pair, then "&amp;" + strParams
        /// when strParams is neither null nor empty. For strClass "login" and strParams
        /// "username=a&amp;password=b", the query ends in "...&amp;username=a&amp;password=b".
        /// strParams is appended as given, so the caller escapes each value. A non-2xx reply leaves
        /// IsError true and Result null. An exception puts its message and stack trace into Result,
        /// also with IsError true.
        /// </summary>
        public static ServerResult MethodGet(string strClass, string strParams)
        {
            ServerResult result = new ServerResult();
            // A call counts as failed (Result null) until the server answers it.
            result.IsError = true;
            try
            {
                string url = "http://www.travel-service.example/api/" + strClass + "?appid=YOUR_APP_ID";
                if (!string.IsNullOrEmpty(strParams))
                {
                    url = url + "&" + strParams;
                }
                // The whole URL, query included, goes through Constants.AdresaServer, the same
                // step the static constructor applies to linkREST.
                url = Constants.AdresaServer(url);

                var client = new RestClient(url);
                var request = new RestRequest(Method.GET);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                // The timeout is in milliseconds, so this is 20 seconds. Execute is synchronous
                // and blocks the calling thread for up to this long.
                request.Timeout = 20000;
                
                IRestResponse response = client.Execute(request);
                // IsSuccessful needs a completed response with a 2xx status. RestSharp reports
                // timeouts and transport errors in the response rather than throwing them, so
                // these also leave IsError true and Result null.
                if (response.IsSuccessful)
                {
                    result.Result = response.Content.ToString();
                    result.IsError = false;
                }
                return result;
            }
            catch (Exception ex)
            {
                result.Result = ex.Message + ex.StackTrace;
                result.IsError = true;
                return result;
            }
        }
        /// <summary>
        /// Shorthand for a GET with no extra query parameters; the null makes the overload skip the
        /// "&amp;" step.
        /// </summary>
        public static ServerResult MethodGet(string strClass)
        {
            return MethodGet(strClass, null);
        }
        /// <summary>
        /// Uses the same URL building and result rules as MethodGet but sends a POST. The request
        /// carries no body, so all data travels in the query string.
        /// </summary>
        public static ServerResult MethodPost(string strClass, string strParams)
        {
            ServerResult result = new ServerResult();
            // A call counts as failed (Result null) until the server answers it.
            result.IsError = true;
            try
            {
                string url = "http://www.travel-service.example/api/" + strClass + "?appid=YOUR_APP_ID";
                if (!string.IsNullOrEmpty(strParams))
                {
                    url = url + "&" + strParams;
                }
                url = Constants.AdresaServer(url);

                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    result.Result = response.Content.ToString();
                    result.IsError = false;
                }
                return result;
            }
            catch (Exception ex)
            {
                result.Result = ex.Message + ex.StackTrace;
                result.IsError = true;
                return result;
            }
        }

        #region Colectarie

        /// <summary>
        /// Credentials are escaped with Uri.EscapeDataString and sent as two path segments, so a
        /// "/" in a password becomes %2F instead of splitting the path. A 2xx reply is deserialized
        /// into Utilizatori. Any other status gives a new, empty Utilizatori, while an exception,
        /// including malformed JSON, gives null. Callers therefore see three distinct outcomes.
        /// </summary>
        public static Utilizatori Login(string user, string password)
        {
            try
            {
                
                var client = new RestClient(linkREST + "login/" + Uri.EscapeDataString(user) + "/" + Uri.EscapeDataString(password));
                var request = new RestRequest(Method.GET);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject<Utilizatori>(response.Content);
                    return json;                    
                }
                else
                {
                    return new Utilizatori();                    
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a GET to existaFP/ with nrfp as the last path segment and deserializes a 2xx reply
        /// into ResultIDNume. A failed status and an exception both give null, so null alone cannot
        /// say which happened.
        /// </summary>
        public static ResultIDNume ExistaFP(string nrfp)
        {
            try
            {

                var client = new RestClient(linkREST + "existaFP/" + nrfp);
                var request = new RestRequest(Method.GET);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultIDNume>(response.Content);
                    return json;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Serializes the Soferi object with Json.NET and posts it as the raw JSON body. The reply
        /// becomes a VerificaSoferResult, or null on a failed status, an exception or JSON that
        /// does not parse.
        /// </summary>
        public static VerificaSoferResult VerificSofer(Soferi dateSofer)
        {
            try
            {
               
                var client = new RestClient(linkREST + "verificaSofer");
                var request = new RestRequest(Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                var par = JsonConvert.SerializeObject(dateSofer);
                request.AddParameter("application/json", par, ParameterType.RequestBody);
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject<VerificaSoferResult>(response.Content);
                    return json;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the driver as JSON like VerificSofer but returns the reply body untouched. Null
        /// means the call failed or threw, so an empty string still counts as a successful reply.
        /// </summary>
        public static string DebarcaSofer(Soferi dateSofer)
        {
            try
            {
               
                var client = new RestClient(linkREST + "debarcaSofer");
                var request = new RestRequest(Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                var par = JsonConvert.SerializeObject(dateSofer);
                request.AddParameter("application/json", par, ParameterType.RequestBody);
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {                    
                    return response.Content;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The reply body must be a bare integer: "15" returns 15. A quoted "\"15\"" or a value
        /// beyond int range makes int.Parse throw, and the catch turns that into 0. A failed status
        /// and an exception also give 0, so 0 is the only failure signal.
        /// </summary>
        public static int UpdateStartCondus(Condus dateCondus)
        {
            try
            {
                var client = new RestClient(linkREST + "updateStartCondus");
                var request = new RestRequest(Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                var par = JsonConvert.SerializeObject(dateCondus);
                request.AddParameter("application/json", par, ParameterType.RequestBody);
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    return int.Parse(response.Content);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same contract as UpdateStartCondus, for the updateEndCondus endpoint: the integer body
        /// on success, 0 for any failure or unparsable reply.
        /// </summary>
        public static int UpdateEndCondus(Condus dateCondus)
        {
            try
            {
               
                var client = new RestClient(linkREST + "updateEndCondus");
                var request = new RestRequest(Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                var par = JsonConvert.SerializeObject(dateCondus);
                request.AddParameter("application/json", par, ParameterType.RequestBody);
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    return int.Parse(response.Content);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Posts the issued ticket as JSON and returns the integer in the reply body. Every failure
        /// path, including a non-numeric body, collapses to 0.
        /// </summary>
        public static int SetBilet(BiletEmis dateBilet)
        {
            try
            {
                var client = new RestClient(linkREST + "setbilet");
                var request = new RestRequest(Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                var par = JsonConvert.SerializeObject(dateBilet);
                request.AddParameter("application/json", par, ParameterType.RequestBody);
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    return int.Parse(response.Content);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends a GET with id as the last path segment and parses the reply as an integer, as
        /// UpdateStartCondus does, with 0 for any failure.
        /// </summary>
        public static int StergeCalator(string id)
        {
            try
            {
                
                var client = new RestClient(linkREST + "stergecalator/" + id);
                var request = new RestRequest(Method.GET);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    return int.Parse(response.Content);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Posts the passenger as JSON and deserializes the reply into ResultDebarcare. Null covers
        /// a failed status, an exception and JSON that does not parse.
        /// </summary>
        public static ResultDebarcare DebarcCalator(Calatori dataCalator)
        {
            try
            {
                var client = new RestClient(linkREST + "debarccalator");
                var request = new RestRequest(Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                var par = JsonConvert.SerializeObject(dataCalator);
                request.AddParameter("application/json", par, ParameterType.RequestBody);
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultDebarcare>(response.Content);
                    return json;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the passenger as JSON and returns the raw reply text, or null when the call fails
        /// or throws.
        /// </summary>
        public static string VerificCalator(Calatori dataCalator)
        {
            try
            {
                var client = new RestClient(linkREST + "verificcalator");
                var request = new RestRequest(Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("content-type", "application/json");
                var par = JsonConvert.SerializeObject(dataCalator);
                request.AddParameter("application/json", par, ParameterType.RequestBody);
                request.Timeout = 20000;

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    return response.Content.ToString();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        #endregion
    }
}
