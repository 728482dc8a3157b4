/*
 * Wraps a RestSharp client bound to one base URL to send JSON or form POSTs and GETs, logging
 * requests and responses through MqEventLog. Each request method builds a fresh RestRequest and
 * adds a bearer Authorization header when SessionToken is set. It then adds the pending Headers
 * and a body or parameters, executes the request and reports the HTTP status through an out value
 * or a return. The typed overloads Post<T, R> and Get<R> sit on top of the string-returning Post
 * and Get and deserialize the returned text with SimpleJson. Headers are cleared after each
 * request that does not throw, while Parameters stays filled across calls.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using RestSharp;

namespace SolvoFen
{
    public class HTTPClient
    {

        /// <summary>
        /// When non-empty, each request method adds an "Authorization: Bearer &lt;token&gt;"
        /// header; an empty string sends no Authorization header from this property.
        /// </summary>
        public string SessionToken { get; set; } = "";

        /// <summary>
        /// Receives the failure details from the string Post and Get when the status is not 200, in
        /// addition to their MqEventLog entries.
        /// </summary>
        public BaseLogger Logger { get; set; } = new BaseLogger();
        /// <summary>
        /// Base address of the remote server
        /// </summary>
        public string BaseURL { get; set; } = "";

        private RestClient _restClient = null;

        /// <summary>
        /// Extra headers for the next request only: each request method sends them and then sets
        /// this to null once the call gets through without an exception, so callers must refill it
        /// before every request.
        /// </summary>
        public List<HTTPItem> Headers = null;

        /// <summary>
        /// Values filled through AddParameter and read only by Post&lt;T&gt;(resource, out status);
        /// nothing in this class resets it, so values added for one call are sent again on later
        /// calls.
        /// </summary>
        public List<HTTPItem> Parameters = null;

        public class HTTPItem
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }


        public HTTPClient(string baseURL)
        {
            InitHTTPClient(baseURL);
        }

        public HTTPClient(string baseURL, string userName, string password)
        {
            InitHTTPClient(baseURL, userName, password);
        }

        /// <summary>
        /// Shared by both constructors; the empty default user name means no authenticator is
        /// attached.
        /// </summary>
        private void InitHTTPClient(string baseURL, string userName = "", string password = "")
        {
            _restClient = new RestClient(baseURL);
            // ServicePointManager.SecurityProtocol is a process-wide setting, so building any
            // instance restricts connections made through ServicePointManager in the whole process
            // to TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            this.BaseURL = baseURL;
            if (!String.IsNullOrEmpty(userName))
            {
                // Basic authentication is attached to the client, not to a request, so it applies
                // to every request this instance sends; the password may be empty.
                _restClient.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(userName, password);
            }
        }

        /// <summary>
        /// Creates the list on first use and appends without checking names, so adding the same
        /// name twice sends both values.
        /// </summary>
        public void AddParameter(string name, string value)
        {
            var item = new HTTPItem();
            item.Name = name;
            item.Value = value;
            if (this.Parameters == null)
            {
                this.Parameters = new List<HTTPItem>();
            }
            this.Parameters.Add(item);
        }

        /// <summary>
        /// Returns true only for status 200: a 201 Created or 204 No Content reply, or an exception
        /// before a response arrives, all give false.
        /// </summary>
        public bool PostB<T>(string resource, T bodyPost)
        {
            bool ret = false;
            try
            {
                HttpStatusCode status;
                this.Post<T>(resource, bodyPost, out status);
                if (status == HttpStatusCode.OK)
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);

            }
            return ret;
        }

        public string Post<T>(string resource, T bodyPost)
        {
            HttpStatusCode status;
            return Post<T>(resource, bodyPost, out status);
        }

        /// <summary>
        /// Sends bodyPost as JSON and returns the response text only for status 200; any other
        /// status, or an exception, returns an empty string.
        /// </summary>
        public string Post<T>(string resource, T bodyPost, out HttpStatusCode responseStatus)
        {

            IRestResponse response = null;
            string ret = string.Empty;
            // Assigned first so the out value holds 300 Ambiguous when an exception is thrown
            // before Execute returns.
            responseStatus = HttpStatusCode.Ambiguous;
            try
            {
                MqEventLog.LogInformation("HTTPClient.GetPostResponse Posting to:\n" + this.BaseURL + resource, MqEventLog.EventLogLevel.Debug);

                var requestF = new RestRequest(Method.POST);
                requestF.Resource = resource;
                requestF.RequestFormat = DataFormat.Json;
                if (!String.IsNullOrEmpty(SessionToken))
                {
                    requestF.AddHeader("Authorization", "Bearer " + this.SessionToken);
                }

                if (Headers != null)
                {
                    foreach (var header in Headers)
                    {
                        requestF.AddHeader(header.Name, header.Value);
                    }
                }
                // RestSharp serializes the object as the JSON request body; the JSON_Serialize
                // call on the next line only produces the debug log text.
                requestF.AddJsonBody(bodyPost);
                MqEventLog.LogInformation("Body:\n" + VNString.JSON_Serialize(bodyPost), MqEventLog.EventLogLevel.Debug);

                response = _restClient.Execute(requestF);
                responseStatus = response.StatusCode;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ret = response.Content;
                    MqEventLog.LogInformation("Response OK:\n" + ret, MqEventLog.EventLogLevel.Debug);
                }
                else
                {
                    var extraInfo = PrintInfo(requestF, response);
                    Logger.LogInformation("Response Not OK:\n" + ret + "\n" + extraInfo, MqEventLog.EventLogLevel.NormalMin);
                }

                // Reached only when nothing above threw, so after an exception the pending Headers
                // stay set and go out with the next request.
                Headers = null;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);

            }

            return ret;
        }

        /// <summary>
        /// Posts without a JSON body: the request format is None and the entries in Parameters are
        /// added as plain parameters, which RestSharp sends as a form-encoded body for POST. The
        /// reply is returned as T only on status 200, otherwise default(T).
        /// </summary>
        public T Post<T>(string resource, out HttpStatusCode responseStatus)
        {
            IRestResponse<T> response = null;

            T ret = default(T);
            responseStatus = HttpStatusCode.Ambiguous;

            try
            {

                MqEventLog.LogInformation("HTTPClient.Post Posting to:\n" + this.BaseURL + resource, MqEventLog.EventLogLevel.Debug);

                var requestF = new RestRequest(Method.POST);
                requestF.Resource = resource;
                requestF.RequestFormat = DataFormat.None;
                if (!String.IsNullOrEmpty(SessionToken))
                {
                    requestF.AddHeader("Authorization", "Bearer " + this.SessionToken);
                }

                if (Headers != null)
                {
                    foreach (var header in Headers)
                    {
                        requestF.AddHeader(header.Name, header.Value);
                    }
                }

                if (Parameters != null)
                {
                    foreach (var param in Parameters)
                    {
                        MqEventLog.LogInformation("HTTPClient.Post body:\n" + param.Name + ":" + param.Value, MqEventLog.EventLogLevel.Debug);
                        requestF.AddParameter(param.Name, param.Value);
                    }
                }
                // Execute<T> lets RestSharp deserialize the response content into response.Data,
                // choosing its deserializer by the response content type.
                response = _restClient.Execute<T>(requestF);
                responseStatus = response.StatusCode;
                if (response.StatusCode == HttpStatusCode.OK)
                {

                    ret = response.Data;
                    MqEventLog.LogInformation("HTTPClient.Post Response OK:\n" + ret, MqEventLog.EventLogLevel.Debug);
                    
                }
                else
                {
                    MqEventLog.LogInformation("HTTPClient.Post Response Not OK:\n" +  ret + "\nStatus: " + response.StatusCode + "\nError: " + response.ErrorMessage, MqEventLog.EventLogLevel.Debug);
                }
                Headers = null;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return ret;

        }

        /// <summary>
        /// Get result as string from the API callwhere RESOURCE is the relative path from the Base URL
        /// </summary>
        public string Get(string resource, List<HTTPItem> queryStringParams, out HttpStatusCode responseStatus)
        {
            IRestResponse response = null;
            string ret = string.Empty;
            responseStatus = HttpStatusCode.Ambiguous;
            try
            {

                MqEventLog.LogInformation("HTTPClient.Get request to:\n" + this.BaseURL + resource, MqEventLog.EventLogLevel.Debug);

                var requestF = new RestRequest(Method.GET);
                requestF.Resource = resource;
                requestF.RequestFormat = DataFormat.None;
                if (!String.IsNullOrEmpty(SessionToken))
                {
                    requestF.AddHeader("Authorization", "Bearer " + this.SessionToken);
                }
                if (Headers != null)
                {
                    foreach (var header in Headers)
                    {
                        requestF.AddHeader(header.Name, header.Value);
                    }
                }
                if (queryStringParams != null)
                {
                    foreach (var param in queryStringParams)
                    {
                        // For a GET request RestSharp puts these parameters into the query string,
                        // so Name "id" with Value "5" adds "id=5"; a null list adds none.
                        requestF.AddParameter(param.Name, param.Value);
                    }
                }

                response = _restClient.Execute(requestF);
                // Unlike the string Post, the response text is returned whatever the status, so an
                // error body from a 404 or 500 reaches the caller and only responseStatus shows
                // the failure.
                ret = response.Content;
                responseStatus = response.StatusCode;
                if (response.StatusCode == HttpStatusCode.OK)
                {

                    MqEventLog.LogInformation("HTTPClient.Get Response OK:\n" + ret, MqEventLog.EventLogLevel.Debug);
                }
                else
                {
                    var extraInfo = PrintInfo(requestF, response);
                    Logger.LogInformation("HTTPClient.Get Response Not OK:\n" + ret + "\n" + extraInfo, MqEventLog.EventLogLevel.Debug);
                }
                Headers = null;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return ret;
        }

        /// <summary>
        /// Posts the body and gets the response from the API call
        /// </summary>
        /// <typeparam name="R"> The type the response content is deserialized into from JSON</typeparam>
        /// <returns></returns>
        public R Post<T, R>(string resource, T bodyPost)
        {
            // A non-200 reply makes Post return an empty string, which skips deserialization and
            // leaves default(R), so null for reference types; invalid JSON is caught below with
            // the same result.
            R ret = default(R);
            try
            {

                MqEventLog.LogInformation("HTTPClient.Post<T,R> Posting to:\n" + this.BaseURL + resource, MqEventLog.EventLogLevel.Debug);

                string response = Post<T>(resource, bodyPost);
                if (!String.IsNullOrEmpty(response))
                {
                    ret = RestSharp.SimpleJson.DeserializeObject<R>(response);

                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex.Message);
                MqEventLog.LogError(ex.InnerException);
            }

            return ret;
        }

        public R Get<R>(string resource, List<HTTPItem> queryStringParams)
        {
            // Builds on Get, which returns the body for any status, so an error reply with a JSON
            // body is still deserialized into R; the status is discarded, and an empty body gives
            // default(R).
            R ret = default(R);
            try
            {

                MqEventLog.LogInformation("HTTPClient.Get<T,R> Request to:\n" + this.BaseURL + resource, MqEventLog.EventLogLevel.Debug);
                System.Net.HttpStatusCode responseStatus = HttpStatusCode.Ambiguous;
                string response = Get(resource, queryStringParams, out responseStatus);
                if (!String.IsNullOrEmpty(response))
                {
                    ret = RestSharp.SimpleJson.DeserializeObject<R>(response);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex.Message);
                MqEventLog.LogError(ex.InnerException);
            }

            return ret;
        }

        /// <summary>
        /// Builds the extra text logged for non-OK responses: the full URI RestSharp builds for the
        /// request, the status code and the transport error message.
        /// </summary>
        private string PrintInfo(RestRequest request, IRestResponse response)
        {
            System.Text.StringBuilder info = new StringBuilder();
            info.AppendLine("The response after calling the URL '" + _restClient.BuildUri(request) + "' was not OK - HTTP Code:" + response.StatusCode.ToString());

            info.AppendLine("Error message:");
            info.AppendLine(response.ErrorMessage);

            // Only whether a token exists is written, never the token itself.
            info.AppendLine("Token:" + (String.IsNullOrEmpty(SessionToken) ? "(none)" : "(set)"));
            return info.ToString();
        }
    }
}
