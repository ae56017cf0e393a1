// Stand-in for the cloud file-sharing service: the one request the project makes outside the client library,
// GET {BaseUri}/ActiveDirectory/Groups with a bearer token, answered over HTTP on a free loopback port with the groups
// of that host's in-memory account (CloudAccount). The account's groups carry no Active Directory GUID.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Exceptions;
using Newtonsoft.Json;

namespace MeldaRix.Api.Client
{
    public class ActiveDirectoryGroupsListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public ActiveDirectoryGroupsListener()
        {
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            BaseUri = new Uri("http://127.0.0.1:" + port + "/sf/v3");
            _listener.Prefixes.Add(BaseUri + "/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>
        /// The API address to give a client of this listener's account.
        /// </summary>
        public Uri BaseUri { get; }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        /// <summary>
        /// {"value":[{"Group":{"Name":...},"ADGuid":null,"Id":...,"url":".../ActiveDirectoryGroups(id)"}]} for a valid
        /// token; an error status with the service's message otherwise.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            HttpStatusCode status = HttpStatusCode.OK;
            string body;
            try
            {
                if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != BaseUri.AbsolutePath + "/ActiveDirectory/Groups")
                {
                    throw CloudAccount.NotFound("Resource");
                }
                string authorization = context.Request.Headers["Authorization"] ?? string.Empty;
                CloudAccount account = CloudAccount.For(context.Request.Url);
                lock (account)
                {
                    account.SignedInUser(authorization.StartsWith("Bearer ") ? authorization.Substring("Bearer ".Length) : null);
                    body = JsonConvert.SerializeObject(new
                    {
                        value = account.Groups.Values.Select(g => new
                        {
                            Group = new { g.Name },
                            ADGuid = (string)null,
                            g.Id,
                            url = CloudAccount.EntityUri(BaseUri, "ActiveDirectoryGroups", g.Id)
                        })
                    });
                }
            }
            catch (ODataException e)
            {
                status = e.Code;
                body = JsonConvert.SerializeObject(new { message = e.Message });
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
