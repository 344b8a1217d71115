// Stand-in for HttpSelfHostServer of the ASP.NET Web API self-host package
// (Microsoft.AspNet.WebApi.SelfHost), which no package registry here serves; Mono's own
// System.Web.Http.SelfHost is the first version, without the binding settings this program sets.
// It serves the configuration's Web API (HttpServer) behind System.Net.HttpListener on the base
// address (https when the address is https; under Mono a certificate must be registered for the
// port with httpcfg).
//
// NO SIGN-IN: Windows sign-in (Negotiate), which the configuration asks for, is not available on
// these machines. This server does not authenticate callers: it serves every request as the
// account the server process runs under (WindowsIdentity.GetCurrent()), set as the request's
// principal and as Thread.CurrentPrincipal, so authorization filters see that identity,
// authenticated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using System.Web.Http.SelfHost.Channels;
using NLog;

namespace System.Web.Http.SelfHost
{
    public sealed class HttpSelfHostServer : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly HttpSelfHostConfiguration _configuration;
        private readonly HttpMessageInvoker _invoker;
        private readonly IPrincipal _principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
        private readonly HashSet<Task> _pending = new HashSet<Task>();
        private readonly object _sync = new object();
        private bool _closing;
        private HttpListener _listener;
        private Task _accepting;

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _invoker = new HttpMessageInvoker(new HttpServer(configuration), true);
        }

        public Task OpenAsync()
        {
            var binding = new HttpBinding();
            _configuration.ConfigureBinding(binding);
            var transport = new HttpTransportBindingElement();
            binding.ConfigureTransportBindingElement?.Invoke(transport);

            var address = _configuration.BaseAddress;
            var https = address.Scheme == Uri.UriSchemeHttps;
            if (https != (binding.Security.Mode == HttpBindingSecurityMode.Transport))
            {
                throw new InvalidOperationException(string.Format(
                    "The address '{0}' does not fit the binding's security mode {1}", address, binding.Security.Mode));
            }
            if (transport.AuthenticationScheme != AuthenticationSchemes.Anonymous)
            {
                Logger.Warn("{0} sign-in is not available: requests are served without it, as '{1}'",
                    transport.AuthenticationScheme, _principal.Identity.Name);
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(address.Scheme + "://+:" + address.Port + address.AbsolutePath.TrimEnd('/') + "/");
            listener.Start();
            _listener = listener;
            _accepting = AcceptAsync(listener);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Completes the requests in progress (new ones get 503), then stops listening. The listener
        /// stays open until then: stopping it earlier would cut off the answers in progress.
        /// </summary>
        public async Task CloseAsync()
        {
            var listener = _listener;
            if (listener == null)
            {
                return;
            }
            _listener = null;
            Task[] pending;
            lock (_sync)
            {
                _closing = true;
                pending = _pending.ToArray();
            }
            await Task.WhenAll(pending).ConfigureAwait(false);
            listener.Close();
            await _accepting.ConfigureAwait(false);
        }

        public void Dispose()
        {
            CloseAsync().Wait();
            _invoker.Dispose();
        }

        private async Task AcceptAsync(HttpListener listener)
        {
            while (true)
            {
                try
                {
                    var context = await listener.GetContextAsync().ConfigureAwait(false);
                    lock (_sync)
                    {
                        if (!_closing)
                        {
                            var task = Task.Run(() => ProcessAsync(context));
                            _pending.Add(task);
                            task.ContinueWith(t =>
                            {
                                lock (_sync)
                                {
                                    _pending.Remove(t);
                                }
                            });
                            continue;
                        }
                    }
                    context.Response.StatusCode = (int)HttpStatusCode.ServiceUnavailable;
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    if (_listener != listener)
                    {
                        return; // CloseAsync closed the listener.
                    }
                    Logger.Error(e, "Failed to take a request");
                }
            }
        }

        private async Task ProcessAsync(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                using (var request = ToRequestMessage(context.Request))
                {
                    Thread.CurrentPrincipal = _principal;
                    using (var answer = await _invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                    {
                        await WriteAsync(answer, response).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to serve {0} {1}", context.Request.HttpMethod, context.Request.Url);
                try
                {
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (Exception)
                {
                    // The answer has begun already.
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception e)
                {
                    Logger.Debug(e, "Failed to close the answer to {0}", context.Request.Url);
                }
            }
        }

        private HttpRequestMessage ToRequestMessage(HttpListenerRequest listenerRequest)
        {
            // Reads the whole request body, whatever its size. The real self-host refuses a
            // request larger than its configuration's MaxReceivedMessageSize, which is 64 KB by
            // default; this stub has no such setting.
            var request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url)
            {
                Content = new StreamContent(listenerRequest.HasEntityBody ? listenerRequest.InputStream : Stream.Null)
            };
            foreach (string name in listenerRequest.Headers)
            {
                var value = listenerRequest.Headers[name];
                if (!request.Headers.TryAddWithoutValidation(name, value))
                {
                    request.Content.Headers.TryAddWithoutValidation(name, value);
                }
            }

            var policy = _configuration.IncludeErrorDetailPolicy;
            request.SetRequestContext(new HttpRequestContext
            {
                Configuration = _configuration,
                Principal = _principal,
                IsLocal = listenerRequest.IsLocal,
                IncludeErrorDetail = policy == IncludeErrorDetailPolicy.Always
                    || (policy != IncludeErrorDetailPolicy.Never && listenerRequest.IsLocal),
                VirtualPathRoot = _configuration.VirtualPathRoot,
                Url = new UrlHelper(request)
            });
            return request;
        }

        private static async Task WriteAsync(HttpResponseMessage answer, HttpListenerResponse response)
        {
            // The whole answer is buffered and then written with a fixed length. The real
            // self-host can stream when its configuration's TransferMode is set to streamed, a
            // setting this stub does not offer.
            var body = answer.Content == null ? new byte[0] : await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            response.StatusCode = (int)answer.StatusCode;
            response.StatusDescription = answer.ReasonPhrase;
            var headers = answer.Content == null ? answer.Headers : answer.Headers.Concat(answer.Content.Headers);
            foreach (var header in headers)
            {
                if (header.Key == "Content-Length" || header.Key == "Transfer-Encoding")
                {
                    continue;
                }
                response.Headers.Add(header.Key, string.Join(", ", header.Value));
            }
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
        }
    }
}
