/*
 * Sends Delete, Post and Get requests to a resource under a base Uri, with optional string
 * parameters. The generic overloads return a T, which needs a parameterless constructor. Get and
 * Post can also send a body.
 */
using System;
using System.Collections.Generic;

namespace Lanletec.Core.Internal.Network
{
    public interface INetworkConnector
    {
        void Delete(Uri addres, string resource, Dictionary<string, string> parameters = null);

        void Post(Uri addres, string resource, Dictionary<string, string> parameters = null);

        T Delete<T>(Uri addres, string resource, Dictionary<string, string> parameters = null) where T : new();

        T Get<T>(Uri addres, string resource, object body = null, Dictionary<string, string> parameters = null)
            where T : new();

        T Post<T>(Uri addres, string resource, object body = null, Dictionary<string, string> parameters = null)
            where T : new();
    }
}
