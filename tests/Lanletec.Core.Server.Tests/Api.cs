/*
 * Shared helpers for the server tests. They hold one HttpClient on the API root of the local
 * server. Send blocks for the reply text, and Read and Get turn that text into objects, honouring
 * JSON type names. Resources are relative to /api/v1/, so callers prefix them with admin/ or
 * reports/.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Lanletec.Core.Server.Tests
{
    /// <summary>
    /// Calls to the API of the server the fixture started, read as the server writes them.
    /// </summary>
    public static class Api
    {
        private static readonly HttpClient Client;
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

        static Api()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            Client = new HttpClient { BaseAddress = new Uri("https://localhost:" + new SettingsManager().AdminApiPort + "/api/v1/") };
        }

        public static string Send(HttpMethod method, string resource, string body = "")
        {
            var request = new HttpRequestMessage(method, resource);
            if (method == HttpMethod.Post)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            // The body is returned whatever the status code, so errors come back as text for the
            // tests to inspect.
            return Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        public static T Read<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        public static T Get<T>(string resource) => Read<T>(Send(HttpMethod.Get, resource));
    }
}
