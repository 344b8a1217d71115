using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Http.SelfHost;
using System.Web.Http.SelfHost.Channels;

namespace Lanletec.Core.Server.Administration
{
    //
    // Summary:
    //     Provides a configuration class for System.Web.Http.SelfHost.HttpSelfHostServer
    //     which provides support for HTTPS.
    internal class HttpsSelfHostConfiguration : HttpSelfHostConfiguration
    {
        //
        // Summary:
        //     Initializes a new instance of the System.Web.Http.SelfHost.HttpSelfHostConfiguration
        //     class with a non default base address.
        //
        // Parameters:
        //   baseAddress:
        //     The base address for this instance.
        public HttpsSelfHostConfiguration(string baseAddress) : base(baseAddress) { }
        //
        // Summary:
        //     Initializes a new instance of the System.Web.Http.SelfHost.HttpSelfHostConfiguration
        //     class with a non default base address.
        //
        // Parameters:
        //   baseAddress:
        //     The base address for this instance.
        public HttpsSelfHostConfiguration(Uri baseAddress) : base(baseAddress) { }

        /// <summary>
        /// Transport security means the base address must be https and the listening port needs a
        /// server certificate bound to it.
        /// </summary>
        protected override BindingParameterCollection OnConfigureBinding(HttpBinding httpBinding)
        {
            httpBinding.Security.Mode = HttpBindingSecurityMode.Transport;
            // Windows client credentials require callers to authenticate with their Windows
            // account.
            httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            // This callback runs when the transport element is built. It pins the scheme to
            // Negotiate, which lets the client use Kerberos or fall back to NTLM.
            httpBinding.ConfigureTransportBindingElement = element =>
                {
                    element.AuthenticationScheme = AuthenticationSchemes.Negotiate;
                };
            // Called last so the base applies its settings to the binding configured above.
            return base.OnConfigureBinding(httpBinding);
        }
    }
}
