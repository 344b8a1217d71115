/*
 * Holds the error fields that JsonNetworkConnector reads from a failed response's body.
 */
using System;

namespace Lanletec.Core
{
    public class ExceptionResponse : Exception
    {
        public string ExceptionType { get; set; }

        public string MessageDetail { get; set; }

        public string ExceptionMessage { get; set; }
    }
}
