/*
 * Sends NTLM-authenticated JSON requests through RestSharp to a base address plus a resource path,
 * and turns each response into a typed object or an exception. Every public Delete, Get or Post
 * call goes through the untyped Request. Request builds a fresh client and request, executes it
 * and hands the response to CheckForErrors. The typed overloads then deserialize the body with
 * Json.NET, where embedded type names may pick concrete classes only through ExchangedTypesBinder.
 * A transport error, or any status other than 200 or 204, is logged and thrown through
 * ThrowRequestError as a plain Exception whose message is taken from the response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Web.Script.Serialization;
using Lanletec.Core.Internal.Network;

namespace Lanletec.Core
{
    public class JsonNetworkConnector : INetworkConnector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public JsonNetworkConnector()
        {
            // Registers a process-wide handler on ServicePointManager that accepts a server
            // certificate only when there are no SSL policy errors; each new instance appends
            // another handler.
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }

        public void Delete(Uri addres, string resource, Dictionary<string, string> parameters = null)
        {
            Request(addres, resource, null, parameters, Method.DELETE);
        }

        public void Post(Uri addres, string resource, Dictionary<string, string> parameters = null)
        {
            // The untyped Post sends no body, only query parameters, and drops the response once
            // it has passed the error checks.
            Request(addres, resource, null, parameters, Method.POST);
        }

        public T Delete<T>(Uri addres, string resource, Dictionary<string, string> parameters = null) 
            where T : new()
        {
            return Request<T>(addres, resource, null, parameters, Method.DELETE);
        }

        /// <summary>
        /// A given body is still sent as JSON even though the method is GET.
        /// </summary>
        public T Get<T>(Uri addres, string resource, object body = null, Dictionary<string, string> parameters = null) 
            where T : new()
        {
            return Request<T>(addres, resource, body, parameters, Method.GET);
        }

        public T Post<T>(Uri addres, string resource, object body = null, Dictionary<string, string> parameters = null) 
            where T : new()
        {
            return Request<T>(addres, resource, body, parameters, Method.POST);
        }

        private IRestResponse Request(Uri addres, string resource, object body = null, Dictionary<string, string> parameters = null,
            Method method = Method.GET)
        {
            Logger.Trace("Starting request {0}{1} with method {2}", addres, resource, method);
            // A new client is built for every call, so requests share nothing but the logger and
            // the certificate handler.
            var client = new RestClient();
            client.BaseUrl = addres;
            client.Authenticator = new NtlmAuthenticator();

            var request = new RestRequest(resource, method);
            request.RequestFormat = DataFormat.Json;
            if (body != null)
            {
                request.AddJsonBody(body);
            }
            if (parameters != null)
            {
                foreach (var item in parameters)
                {
                    // Parameters always go into the query string, whatever the method.
                    request.AddParameter(item.Key, item.Value, ParameterType.QueryString);
                }
            }

            // Execute reports failures inside the response rather than throwing, so CheckForErrors
            // must inspect it before anything is returned.
            var result = client.Execute(request);
            Logger.Trace("Request status code {0}", result.StatusCode);
            CheckForErrors(result);
            Logger.Trace("Request finished succesfully}");
            return result;
        }

        private T Request<T>(Uri addres, string resource, object body, Dictionary<string, string> parameters,
            Method method = Method.GET) where T : new()
        {
            var result = Request(addres, resource, body, parameters, method);
            var serializerSettings = new JsonSerializerSettings();
            // The server names each object's type, so a report arrives as the flat or categorized
            // report it is, with its users and groups; the binder lets the payload choose only
            // among the exchanged types.
            serializerSettings.TypeNameHandling = TypeNameHandling.Objects;
            serializerSettings.SerializationBinder = new ExchangedTypesBinder();
            return JsonConvert.DeserializeObject<T>(result.Content, serializerSettings);
        }

        /// <summary>
        /// Binds only types of Lanletec.Core.Interchange (generic ones only over such types).
        /// </summary>
        private class ExchangedTypesBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// The allowed assembly is located through ReportBase, so any type defined alongside
            /// that class can be bound.
            /// </summary>
            private static readonly Assembly Exchanged = typeof(Interchange.Reports.ReportBase).Assembly;

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The payload's assembly part must equal the simple name exactly; a name from any
                // other assembly yields null here and is rejected below.
                var type = assemblyName == Exchanged.GetName().Name ? base.BindToType(assemblyName, typeName) : null;
                if (type == null || !IsExchanged(type))
                {
                    throw new JsonSerializationException(string.Format("Type '{0}, {1}' is not an exchanged type", typeName, assemblyName));
                }
                return type;
            }

            private static bool IsExchanged(Type type)
            {
                // Recurses into generic arguments, so a generic exchanged type closed over string
                // fails because string lives in another assembly; a non-generic type has no
                // arguments and passes.
                return type.Assembly == Exchanged && type.GetGenericArguments().All(IsExchanged);
            }
        }

        private void CheckForErrors(IRestResponse result)
        {
            Logger.Trace("Response status {0}", result.ResponseStatus);
            // Transport failures, such as a failed connection, are checked first because such a
            // response carries no meaningful status code.
            if (result.ResponseStatus == ResponseStatus.Error)
            {
                ThrowRequestError(new Exception(result.ErrorMessage), result);
            }
            // Only 200 and 204 count as success; 201, redirects and every other code are treated
            // as errors.
            if (result.StatusCode != HttpStatusCode.OK && result.StatusCode != HttpStatusCode.NoContent)
            {
                ExceptionResponse exceptionResponse = null;
                try
                {
                    // Parsing is best effort: a body not in this shape is logged and falls through
                    // to the raw-body message.
                    exceptionResponse = new JavaScriptSerializer().Deserialize<ExceptionResponse>(result.Content);
                }
                catch (Exception e)
                {
                    Logger.Trace(e, "Can't convert response to ExceptionResponse");
                }

                if (exceptionResponse != null)
                {
                    // ExceptionMessage wins over MessageDetail because each ThrowRequestError
                    // throws; e.g. a 500 whose body has ExceptionMessage "x" and MessageDetail "y"
                    // throws with message "x".
                    if (exceptionResponse.ExceptionMessage != null)
                    {
                        ThrowRequestError(new Exception(exceptionResponse.ExceptionMessage), result);
                    }
                    if (exceptionResponse.MessageDetail != null)
                    {
                        ThrowRequestError(new Exception(exceptionResponse.MessageDetail), result);
                    }
                }

                // Last resort is the body text, or the HTTP status description when the body is
                // empty, as for a bare 404.
                ThrowRequestError(new Exception(!string.IsNullOrEmpty(result.Content) ? result.Content : 
                    result.StatusDescription), result);
            }
        }

        /// <summary>
        /// Always throws after logging; CheckForErrors relies on this to stop at the first matching
        /// error.
        /// </summary>
        private void ThrowRequestError(Exception exception, IRestResponse response)
        {
            Logger.Error(exception, "Error during request, response code: {0}, response status: {1}, content: {2}\n", 
                response.StatusCode, response.ResponseStatus, response.Content);
            throw exception;
        }
    }
}
