/*
 * Sends an HTTP GET to a URL with a given content type and returns the whole response body as a
 * string. Any status other than 200 OK raises an ApplicationException, and a missing response
 * stream gives an empty string.
 */
using System;
using System.IO;
using System.Net;

namespace Onboard.UI.REST
{
    public class RestApiHelper
    {
        public static string DoGetRequest(string apiUrl, string contentType)
        {
            var request = WebRequest.Create(apiUrl) as HttpWebRequest;
            request.Method = "GET";
            request.ContentLength = 0;
            request.ContentType = contentType;
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                // Only 200 passes this check, so other success codes such as 201 or 204 also end
                // here.
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new ApplicationException(String.Format(
                        "Get request failed. Received HTTP {0}", response.StatusCode));
                string result = string.Empty;
                using (var s = response.GetResponseStream())
                {
                    if (s != null)
                    {
                        using (var sr = new StreamReader(s))
                            result = sr.ReadToEnd();
                    }
                }

                return result;
            }
        }
    }
}
