/*
 * Calls the admin API of the server that the "Server" collection starts, over HTTPS on the admin
 * port read from SettingsManager. Send and Get wrap one shared HttpClient and block on each call.
 * Get requires a 200 reply and reads JSON with type names honoured. MinLevels reads the minimum
 * log levels from two NLog files beside the test binaries. Classes in the same xUnit collection do
 * not run in parallel, so these tests never meet other server tests mid-run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.License;
using Newtonsoft.Json;
using Xunit;

namespace Lanletec.Core.Server.Tests
{
    /// <summary>
    /// The admin API's jobs, over HTTPS to the server started as the service starts it.
    /// </summary>
    [Collection("Server")]
    public class AdminApiTests
    {
        /// <summary>
        /// One client serves every test and is built in the static constructor.
        /// </summary>
        private static readonly HttpClient Client;

        static AdminApiTests()
        {
            // The callback returns true for every certificate, so the local server's certificate
            // never stops the calls.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            // The base address ends in '/', so relative resources such as "Configuration?name=..."
            // are appended after admin/.
            Client = new HttpClient { BaseAddress = new Uri("https://localhost:" + new SettingsManager().AdminApiPort + "/api/v1/admin/") };
        }

        private static HttpResponseMessage Send(HttpMethod method, string resource)
        {
            var request = new HttpRequestMessage(method, resource);
            if (method == HttpMethod.Post)
            {
                // A POST gets an empty body, because these tests pass every value in the query
                // string.
                request.Content = new StringContent("");
            }
            // .Result blocks until the reply arrives. SendAsync does not throw on error status
            // codes, so tests can assert on them.
            return Client.SendAsync(request).Result;
        }

        private static T Get<T>(string resource)
        {
            var response = Send(HttpMethod.Get, resource);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // TypeNameHandling.Objects lets $type entries in the JSON pick the concrete types to
            // build.
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result,
                new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });
        }

        private static string Body(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// For each file this takes the text after the first minlevel=" (10 characters) up to the
        /// next quote, then joins the two results, for example "Error,Error". Only the first
        /// minlevel in each file counts.
        /// </summary>
        private static string MinLevels() => string.Join(",", new[] { "Server.NLog.config", "AdministrativeConsole.NLog.config" }
            .Select(x => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, x)))
            .Select(x => x.Substring(x.IndexOf("minlevel=\"") + 10).Split('"')[0]));

        [Fact]
        public void EventSourcesOfANewDatabaseAreEmpty()
        {
            Assert.Empty(Get<object[]>("EventSources"));
        }

        [Fact]
        public void SettingsAreStoredAndDiagnosticLoggingRewritesTheNLogFiles()
        {
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, "Configuration?name=TrackOnlyConfiguredFileSystemPaths&value=True").StatusCode);
            // The name is read back in another case and still found.
            Assert.Equal("True", Get<string>("Configuration?name=trackonlyconfiguredfilesystempaths"));

            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, "Configuration?name=UseDiagnosticLoggingKey&value=false").StatusCode);
            // Switching diagnostic logging off writes Error as the minimum level in both NLog
            // files. Switching it on writes Trace.
            Assert.Equal("Error,Error", MinLevels());
            Assert.Equal("False", Get<string>("Configuration?name=UseDiagnosticLoggingKey"));

            var refused = Send(HttpMethod.Post, "Configuration?name=UseDiagnosticLoggingKey&value=maybe");
            // A value that is not a boolean fails with 500 and a message naming Boolean, and the
            // NLog files stay as they were.
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Contains("Boolean", Body(refused));
            Assert.Equal("Error,Error", MinLevels());

            Send(HttpMethod.Post, "Configuration?name=UseDiagnosticLoggingKey&value=true");
            Assert.Equal("Trace,Trace", MinLevels());
            Assert.Equal("True", Get<string>("Configuration?name=UseDiagnosticLoggingKey"));
        }

        [Fact]
        public void FsConfigurationIsAddedFilteredPagedUpdatedAndDeleted()
        {
            foreach (var share in new[] { "Public", "HR", "Sales" })
            {
                // id=-1 adds a new entry. %5C encodes each backslash of the share and local paths.
                var added = Send(HttpMethod.Post, "FsConfiguration?id=-1&server=FS1.lanletec.test&path=%5C%5Cfs1%5C" + share + "&localPath=D:%5CShares%5C" + share + "&type=1&auditRights=6");
                Assert.Equal(HttpStatusCode.NoContent, added.StatusCode);
            }
            Send(HttpMethod.Post, "FsConfiguration?id=-1&server=ws1.lanletec.test&path=%5C%5Cws1%5CDocs&localPath=C:%5CDocs&type=1&auditRights=2");

            Assert.Equal(4, Get<long>("FsConfiguration/count"));
            // server=fs1 counts the three file server entries, and localpath=shares\hr picks one
            // of them. All four entries are in the Failed state and none is Verified.
            Assert.Equal(3, Get<long>("FsConfiguration/count?server=fs1"));
            Assert.Equal(1, Get<long>("FsConfiguration/count?localpath=shares%5Chr"));
            Assert.Equal(4, Get<long>("FsConfiguration/count?state=" + (int)FsObjectStates.Failed));
            Assert.Equal(0, Get<long>("FsConfiguration/count?state=" + (int)FsObjectStates.Verified));
            // Pages follow the path order: HR, Public, Sales.
            var page = Get<FsObject[]>("FsConfiguration?server=fs1&skip=1&take=1");
            Assert.Equal(@"\\fs1\Public", page.Single().Path);
            // The server name was posted in upper case and comes back lower case.
            Assert.Equal("fs1.lanletec.test", page.Single().Server);

            var hr = Get<FsObject[]>("FsConfiguration?path=hr").Single();
            // Posting with an existing id updates that entry. It keeps its id under the new path,
            // and the old path no longer matches.
            Send(HttpMethod.Post, "FsConfiguration?id=" + hr.Id + "&server=fs1.lanletec.test&path=%5C%5Cfs1%5CPeople&localPath=D:%5CShares%5CPeople&type=1&auditRights=2");
            Assert.Equal(hr.Id, Get<FsObject[]>("FsConfiguration?path=people").Single().Id);
            Assert.Equal(0, Get<long>("FsConfiguration/count?path=hr"));

            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, "FsConfiguration?id=" + hr.Id).StatusCode);
            Assert.Equal(3, Get<long>("FsConfiguration/count"));
        }

        [Fact]
        public void LicencesAnswerTheTrialsAndRefuseWhatDoesNotVerify()
        {
            // A new server holds one trial licence covering one file server, with its expiry 29 to
            // 30 days from now.
            var trial = Get<LicenseInfo[]>("Licenses").Single();
            Assert.Equal("CysaNor File System Auditor", trial.ProductName);
            Assert.Equal(LicenseType.Trial, trial.Type);
            Assert.Equal(LicenseState.Normal, trial.State);
            Assert.Equal(1, trial.QuantityFss);
            Assert.InRange(trial.Expiration, DateTime.Now.AddDays(29), DateTime.Now.AddDays(30));
            // Each of the three products is found by its name, escaped into the product parameter.
            foreach (var product in new[] { "CysaNor Logon Reporter", "CysaNor File System Auditor", "CysaNor Group Reporter" })
            {
                Assert.Equal(product, Get<LicenseInfo>("Licenses?product=" + Uri.EscapeDataString(product)).ProductName);
            }
            // An unknown product is answered with a "Can't find license" message instead of a
            // licence.
            Assert.Contains("Can't find license", Body(Send(HttpMethod.Get, "Licenses?product=Other")));

            Assert.Contains("Invalid license", Body(Send(HttpMethod.Post, "Licenses?license=garbage")));
            // This licence is well-formed XML whose Signature does not verify. It is refused with
            // 500 and a message about the signature, and the trial stays in place.
            var unsigned = "<License><Id>" + Guid.NewGuid() + "</Id><Type>Standard</Type><Expiration>2099-01-01T00:00:00</Expiration>"
                           + "<Number>1</Number><Product Name=\"CysaNor File System Auditor\" Version=\"1.0\" />"
                           + "<Quantity><Feature Name=\"FileServers\">50</Feature></Quantity><Signature>AAAA</Signature></License>";
            var refused = Send(HttpMethod.Post, "Licenses?license=" + Uri.EscapeDataString(unsigned));
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Contains("signature", Body(refused));
            Assert.Equal(LicenseType.Trial, Get<LicenseInfo[]>("Licenses").Single().Type);

            // Deleting the product's licence answers 204.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, "Licenses?product=" + Uri.EscapeDataString("CysaNor File System Auditor")).StatusCode);
        }
    }
}
