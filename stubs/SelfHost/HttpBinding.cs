// Stand-in for the binding settings of the ASP.NET Web API self-host package
// (System.Web.Http.SelfHost.Channels). Only the members this program sets are here; the
// transport security types themselves come from System.ServiceModel.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace System.Web.Http.SelfHost.Channels
{
    public enum HttpBindingSecurityMode
    {
        None = 0,
        Transport = 1
    }

    public class HttpBindingSecurity
    {
        public HttpBindingSecurityMode Mode { get; set; }

        public HttpTransportSecurity Transport { get; } = new HttpTransportSecurity();
    }

    /// <summary>
    /// How the server listens: HttpSelfHostConfiguration.OnConfigureBinding fills it in before the server opens.
    /// </summary>
    public class HttpBinding
    {
        public HttpBindingSecurity Security { get; } = new HttpBindingSecurity();

        public Action<HttpTransportBindingElement> ConfigureTransportBindingElement { get; set; }
    }
}
