/*
 * Hosts the administration and reports web API over HTTPS on localhost, at the port taken from the
 * settings manager. The constructor builds the configuration. StartListening attaches the resolver
 * from Core.IoC, which supplies the controllers' constructor arguments, then blocks until the
 * server is open. StopListening disposes the server and drops the configuration.
 * LoggerExceptionFilterAttribute logs each action exception with the request address.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.Filters;
using System.Web.Http.SelfHost;
using System.Web.Http.SelfHost.Channels;
using Newtonsoft.Json;
using NLog;
using Lanletec.Core.Internal;

namespace Lanletec.Core.Server.Administration
{
    public class LoggerExceptionFilterAttribute : ExceptionFilterAttribute
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public override void OnException(HttpActionExecutedContext context)
        {
            if (context.Exception != null)
            {
                // This only logs and sets no response, so Web API still sends its usual error
                // response.
                Logger.Error(context.Exception, "Unhandled server exception during '{0}'\n", context.Request.RequestUri);
            }
        }
    }
    public class AdministrationManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ISettingsManager _settingsManager;
        private HttpSelfHostServer _server;
        private HttpsSelfHostConfiguration _config;

        public AdministrationManager(ISettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
            Configure();
        }

        private void Configure()
        {
            _config = new HttpsSelfHostConfiguration(@"https://localhost:" + _settingsManager.AdminApiPort);
            _config.Filters.Add(new LoggerExceptionFilterAttribute());
            // With the XML formatter removed, JSON is the only response format.
            _config.Formatters.Remove(_config.Formatters.XmlFormatter);
            // Serialized objects carry a $type property naming their .NET type, while
            // MetadataPropertyHandling.Ignore keeps metadata properties such as $type in incoming
            // JSON from being read.
            _config.Formatters.JsonFormatter.SerializerSettings.TypeNameHandling = TypeNameHandling.Objects;
            _config.Formatters.JsonFormatter.SerializerSettings.MetadataPropertyHandling = MetadataPropertyHandling.Ignore;
            _config.Formatters.JsonFormatter.SerializerSettings.Formatting = Formatting.Indented;
            _config.Formatters.JsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            _config.Formatters.JsonFormatter.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Local;

            // Neither template has an {id} segment, so id and other simple parameters come from
            // the query string. When the action segment is left out, as in GET
            // api/v1/admin/licenses, the DefaultAction methods are picked by HTTP verb. Both
            // templates accept any controller name.
            _config.Routes.MapHttpRoute("Administrative API", "api/v1/admin/{controller}/{action}",
                new { id = RouteParameter.Optional, action = "DefaultAction" });
            _config.Routes.MapHttpRoute("Reports API", "api/v1/reports/{controller}/{action}",
                new { id = RouteParameter.Optional, action = "DefaultAction" });
        }

        public void StartListening()
        {
            // StopListening drops the configuration, so a start after a stop builds a new one.
            if (_config == null)
            {
                Configure();
            }
            Logger.Debug("Start listening on {0}", _config.BaseAddress);
            _config.DependencyResolver = Core.IoC.Get<IDependencyResolver>();
            _server = new HttpSelfHostServer(_config);
            // Wait blocks the caller until the listener is open, and a failure to open surfaces as
            // an AggregateException.
            _server.OpenAsync().Wait();
        }

        public void StopListening()
        {
            Logger.Debug("Stop listening");
            _config = null;
            _server?.Dispose();
        }
    }
}
