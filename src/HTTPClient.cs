/*
 * Wraps a RestSharp client that sends JSON or form-parameter POSTs and query-string GETs against
 * one base URL, returning raw response text or deserialised objects. Each request method builds a
 * fresh RestRequest and adds a bearer Authorization header when SessionToken is set, plus any
 * caller-supplied Headers. It then executes the request and reports the HTTP status through an out
 * parameter. Headers is set to null once a request has been executed without an exception, while
 * Parameters persists across calls. Exceptions are logged and swallowed, so failures surface as
 * empty strings or default values.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Method = RestSharp.Method;

namespace SolvoFen
{
    #region HTTPClient class

    public class HTTPClient
    {
        #region Public properties

        /// <summary>
        /// When non-empty, this is sent as "Bearer &lt;token&gt;" in the Authorization header of
        /// every request, and PrintInfo shows it only as ***.
        /// </summary>
        public string SessionToken { get; set; } = "";
        public string BaseURL { get; set; } = "";
        /// <summary>
        /// Only the Post overload that sends a JSON body copies response cookies into the client;
        /// the other request methods ignore this flag.
        /// </summary>
        public bool SaveResponseCookie { get; set; }
        /// <summary>
        /// Per-request headers: each request method sets this back to null after executing, so it
        /// has to be assigned again before every call that needs them.
        /// </summary>
        public List<HTTPItem> Headers;
        /// <summary>
        /// Created on first use by AddParameter and never cleared here, so entries accumulate and
        /// are sent on every call to Post&lt;T&gt;(resource, out status).
        /// </summary>
        public List<HTTPItem> Parameters;

        private RestClient _restClient;
        public RestClient RestClient { get { return _restClient; } }

        /// <summary>
        /// Receives the diagnostic text for non-OK responses from the JSON Post and from Get,
        /// buffering it according to its own level mask.
        /// </summary>
        public BaseLogger Logger { get;  set; } = new BaseLogger();

        #endregion

        #region Ctor

        public HTTPClient(string baseURL)
        {
            InitHTTPClient(baseURL);
        }

        public HTTPClient(string baseURL, string userName, string password)
        {
            InitHTTPClient(baseURL, userName, password);
        }

        private void InitHTTPClient(string baseURL, string userName = "", string password = "")
        {
            // ServicePointManager.SecurityProtocol, set just below, is process-wide, so
            // constructing any HTTPClient sets TLS 1.2 for the whole process, not only for this
            // client.
            _restClient = new RestClient(baseURL);
            //TLS1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            BaseURL = baseURL;
            // Basic authentication is attached only when a user name is given; the password is
            // then used as passed, even if empty.
            if (!string.IsNullOrEmpty(userName))
            {
                _restClient.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(userName, password);
            }
        }


        #endregion

        #region Headers and Parameters methods


        /// <summary>
        /// Add parameters sent with POST calls that expect a typed response, for example: 
        /// HttpClient.AddParameter("Test1", "false");
        /// </summary>
        public void AddParameter(string name, string value)
        {
            HTTPItem param = new HTTPItem();
            param.Name = name;
            param.Value = value;
            // Duplicate names are not merged; every added pair is sent.
            if (Parameters == null) Parameters = new List<HTTPItem>();
            Parameters.Add(param);
        }

        #endregion

        #region POST methods

        /// <summary>
        /// POST a Body and expects an HTTP Status OK in the Response
        /// </summary>
        public bool PostB<T>(string resource, T bodyPost)
        {
            // True only when Post reports status 200; any other status, or an exception, leaves it
            // false.
            bool status = false;

            try
            {
                System.Net.HttpStatusCode responseStatus;
                Post(resource, bodyPost, out responseStatus);
                if (responseStatus == System.Net.HttpStatusCode.OK)
                {
                    status = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return status;
        }

        /// <summary>
        /// Gets the raw response to a POST action, doesn't try to deserialise it by default. Allows unknown responses.
        /// </summary>
        public string Post<T>(string resource, T bodyPost)
        {
            HttpStatusCode responseStatus;
            // The status is read into a local and discarded, so callers of this overload can only
            // tell failure by an empty result.
            return Post(resource, bodyPost, out responseStatus);
        }


        /// <summary>
        /// Gets a raw response string to a POST action, doesn't try to deserialise it by default. Allows unknown responses.
        /// </summary>
        public string Post<T>(string resource, T bodyPost, out System.Net.HttpStatusCode responseStatus)
        {
            var httpResponse = default(IRestResponse);
            var stringOutput = string.Empty;
            // Ambiguous is the starting value and is kept if an exception occurs before the
            // response status is read.
            responseStatus = System.Net.HttpStatusCode.Ambiguous;

            try
            {
                MqEventLog.LogInformation("HTTPClient.GetPostResponse Posting to:\n" + BaseURL + resource, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);

                var request = new RestRequest(Method.POST);
                request.Resource = resource;

                //default request format
                request.RequestFormat = DataFormat.Json;
                if (!string.IsNullOrEmpty(SessionToken))
                {
                    request.AddHeader("Authorization", "Bearer " + SessionToken);
                }

                if (Headers != null)
                {
                    foreach (var param in Headers)
                    {
                        request.AddHeader(param.Name, param.Value);
                    }
                }
                //in case we want to send the body already serialised
                request.AddJsonBody(bodyPost);
                // The body is serialised separately with VNString just for this debug line; the
                // request payload comes from AddJsonBody above.
                MqEventLog.LogInformation("Body:\n" + VNString.JSON_Serialize(bodyPost), MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                httpResponse = _restClient.Execute(request);

                // Cookies are copied before the status check, so cookies from a non-OK response
                // are stored as well.
                if (SaveResponseCookie)
                {
                    AddResponseCookiesToClient(httpResponse.Cookies);
                }

                responseStatus = httpResponse.StatusCode;

                //Set the class response
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    // Content is returned only for 200 OK; for any other status the result stays
                    // empty and only the PrintInfo diagnostics go to Logger.
                    stringOutput = httpResponse.Content;
                    MqEventLog.LogInformation("Response OK:\n" + stringOutput, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);

                }
                else
                {
                    var reason = PrintInfo(request, httpResponse);
                    Logger.LogInformation("Response Not OK:\n" + stringOutput + "\n" + reason, MqEventLog.EventLogLevel.NormalMin);
                }

                //clear the headers so if we call again on this object they're irrelevant
                Headers = null;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return stringOutput;
        }

        /// <summary>
        /// The client's CookieContainer is created on the first cookie, and each non-null cookie is
        /// added so that later requests from this client send it back. If one cookie throws, the
        /// catch ends the loop and the remaining cookies are not added.
        /// </summary>
        private void AddResponseCookiesToClient(IList<RestSharp.RestResponseCookie> cookies)
        {
            try
            {
                foreach (var cookie in cookies)
                {
                    if (_restClient.CookieContainer == null)
                    {
                        _restClient.CookieContainer = new CookieContainer();
                    }

                    if (cookie != null)
                        _restClient.CookieContainer.Add(new System.Net.Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Sends a POST without a JSON body, carrying the accumulated Parameters as form values,
        /// and lets RestSharp deserialise a 200 response into T. Any other status, or an exception,
        /// returns default(T).
        /// </summary>
        public T Post<T>(string resource, out System.Net.HttpStatusCode responseStatus)
        {
            var httpResponse = default(IRestResponse<T>);
            var dataOutput = default(T);
            responseStatus = System.Net.HttpStatusCode.Ambiguous;
            try
            {
                MqEventLog.LogInformation("HTTPClient.Post Posting to:\n" + BaseURL + resource, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);

                var request = new RestRequest(Method.POST);
                request.Resource = resource;

                //default request format
                request.RequestFormat = DataFormat.None;
                if (!string.IsNullOrEmpty(SessionToken))
                {
                    request.AddHeader("Authorization", "Bearer " + SessionToken);
                }

                if (Headers != null)
                {
                    foreach (var param in Headers)
                    {
                        request.AddHeader(param.Name, param.Value);
                    }
                }
                if (Parameters != null)
                {
                    foreach (var param in Parameters)
                    {
                        MqEventLog.LogInformation("HTTPClient.Post body:\n" + param.Name + ":" + param.Value, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                        request.AddParameter(param.Name, param.Value);
                    }
                }
                httpResponse = _restClient.Execute<T>(request);
                responseStatus = httpResponse.StatusCode;
                //Set the class response
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    // Data is whatever RestSharp's deserialiser produced for T from the response
                    // body.
                    dataOutput = httpResponse.Data;
                    MqEventLog.LogInformation("HTTPClient.Post Response OK:\n" + dataOutput, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                }
                else
                {
                    MqEventLog.LogInformation("HTTPClient.Post Response Not OK:\n" + dataOutput + "\nStatus: " + httpResponse.StatusCode.ToString() + "\nError: " + httpResponse.ErrorMessage, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                }

                //clear the headers so if we call again on this object they're irrelevant
                Headers = null;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return dataOutput;
        }


        #endregion

        #region GET methods

        /// <summary>
        /// Convenience overload taking parameters inline, e.g. Get("items", out s, new HTTPItem {
        /// Name = "id", Value = "7" }) requests items?id=7. It forwards to the IEnumerable
        /// overload, which already catches its own exceptions.
        /// </summary>
        public string Get(string resource, out System.Net.HttpStatusCode responseStatus, params HTTPItem[] queryStringParams)
        {
            string stringOutput = string.Empty;
            responseStatus = System.Net.HttpStatusCode.Ambiguous;
            try
            {
                stringOutput = Get(resource, queryStringParams, out responseStatus);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return stringOutput;
        }

        public string Get(string resource, IEnumerable<HTTPItem> queryStringParams, out System.Net.HttpStatusCode responseStatus)
        {
            var httpResponse = default(IRestResponse);
            string stringOutput = string.Empty;
            responseStatus = System.Net.HttpStatusCode.Ambiguous;
            try
            {
                MqEventLog.LogInformation("HTTPClient.Get request to:\n" + BaseURL + resource, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);

                var request = new RestRequest(Method.GET);
                request.Resource = resource;

                //default request format
                request.RequestFormat = DataFormat.None;
                if (!string.IsNullOrEmpty(SessionToken))
                {
                    request.AddHeader("Authorization", "Bearer " + SessionToken);
                }

                if (Headers != null)
                {
                    foreach (var param in Headers)
                    {
                        request.AddHeader(param.Name, param.Value);
                    }
                }
                if (queryStringParams != null)
                {
                    foreach (var param in queryStringParams)
                    {
                        // On a GET, RestSharp appends these parameters to the query string.
                        request.AddParameter(param.Name, param.Value);
                    }

                }
                httpResponse = _restClient.Execute(request);
                // Unlike the JSON Post, the content is kept for any status, so an error body still
                // reaches the caller; check responseStatus to tell success from failure.
                stringOutput = httpResponse.Content;
                responseStatus = httpResponse.StatusCode;
                //Set the class response
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    MqEventLog.LogInformation("HTTPClient.Get Response OK:\n" + stringOutput, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                }
                else
                {
                    var reason = PrintInfo(request, httpResponse);
                    // This is logged at Debug level, so Logger buffers it only if its mask accepts
                    // Debug, though it is always forwarded to MqEventLog.
                    Logger.LogInformation("HTTPClient.Get Response Not OK:\n" + stringOutput + "\n" + reason, MqEventLog.EventLogLevel.Debug);
                }

                //clear the headers so if we call again on this object they're irrelevant
                Headers = null;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return stringOutput;
        }



        #endregion

        #region POST and GET methods with return object

        /// <summary>
        /// Deserialises the text from Post with RestSharp's SimpleJson. Because Post returns text
        /// only for status 200, any other status yields default(R), as do an empty body and a parse
        /// failure, which is logged.
        /// </summary>
        public R Post<T, R>(string resource, T bodyPost)
        {
            R Result = default(R);
            try
            {
                MqEventLog.LogInformation("HTTPClient.Post<T,R> Posting to:\n" + BaseURL + resource, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                var response = Post(resource, bodyPost);
                if (!string.IsNullOrEmpty(response))
                {
                    Result = SimpleJson.DeserializeObject<R>(response);
                }

            }
            catch (Exception ex)
            {
                // The message and the inner exception are logged as two separate entries.
                MqEventLog.LogError(ex.Message);
                MqEventLog.LogError(ex.InnerException);
            }

            return Result;
        }

        public R Get<R>(string resource, List<HTTPItem> queryStringParams)
        {
            R Result = default(R);
            try
            {
                MqEventLog.LogInformation("HTTPClient.Get<T,R> Request to:\n" + BaseURL + resource, MqEventLog.EventLogLevel.Debug, MethodBase.GetCurrentMethod()?.Name);
                HttpStatusCode httpStatusCode;
                // Get returns the body for any status, so a non-empty error payload is also
                // deserialised into R. The status is discarded, so this overload gives callers no
                // way to see it.
                var response = this.Get(resource, queryStringParams, out httpStatusCode);
                if (!string.IsNullOrEmpty(response))
                {
                    Result = SimpleJson.DeserializeObject<R>(response);
                }

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex.Message);
                MqEventLog.LogError(ex.InnerException);
            }

            return Result;
        }

        /// <summary>
        /// Builds a multi-line diagnostic with the full request URI as RestSharp builds it, the
        /// status code and the error message, with the token shown only as *** when set.
        /// </summary>
        private string PrintInfo(RestRequest request, IRestResponse response)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("The response after calling the URL '" + _restClient.BuildUri(request) + "' was not OK - HTTP Code:" + response.StatusCode.ToString());
            sb.AppendLine("Error message:");
            sb.AppendLine(response.ErrorMessage);
            sb.AppendLine("Token:" + (string.IsNullOrEmpty(SessionToken) ? "" : "***"));
            return sb.ToString();
        }

        /// <summary>
        /// Name/value pair used for request headers, POST form parameters and GET query parameters
        /// alike.
        /// </summary>
        public class HTTPItem
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        #endregion
    }

    #endregion
}
