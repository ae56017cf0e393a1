// Stand-in for the cloud file-sharing service and its client library: the error every failed request throws.
using System;
using System.Net;

namespace MeldaRix.Api.Client.Exceptions
{
    public class ODataException : Exception
    {
        public ODataException(HttpStatusCode code, string message) : base(message)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; }
    }
}
