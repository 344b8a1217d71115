// Stand-in for HttpSelfHostConfiguration of the ASP.NET Web API self-host package: a Web API
// HttpConfiguration with the base address the server listens on.
using System;
using System.ServiceModel.Channels;
using System.Web.Http.SelfHost.Channels;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(string baseAddress)
            : this(new Uri(baseAddress, UriKind.Absolute))
        {
        }

        public HttpSelfHostConfiguration(Uri baseAddress)
            : base(new HttpRouteCollection(baseAddress.AbsolutePath))
        {
            BaseAddress = baseAddress;
        }

        public Uri BaseAddress { get; }

        /// <summary>
        /// Lets a derived configuration set the binding's security before the server opens.
        /// </summary>
        protected virtual BindingParameterCollection OnConfigureBinding(HttpBinding httpBinding)
        {
            return new BindingParameterCollection();
        }

        internal void ConfigureBinding(HttpBinding httpBinding)
        {
            OnConfigureBinding(httpBinding);
        }
    }
}
