/*
 * Adds a WebRequest extension that sends the request, requires a 200 response and returns the
 * response body read to the end as text. Failures that surface as WebException are logged with the
 * user id, method, URL, request data and any error body the server sent, then rethrown unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using BitFactory.Logging;

namespace EFR_Lib
{
    internal static class HttpWebRequestExtensions
    {
        /// <summary>
        /// Method to send http request.  Include a body of bytes for POST requests.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string TryGetResponse(this WebRequest request, string userId, byte[] data = null)
        {
            Uri requestUri = request.RequestUri;
            // The URL and method are worked out before the try so the catch block can use them in
            // the log message, falling back to "Not set." when they are empty.
            string url = requestUri != null && !string.IsNullOrEmpty(requestUri.ToString()) ? requestUri.ToString() : "Not set.";
            string method = request != null && !string.IsNullOrEmpty(request.Method) ? request.Method : "Not set.";
            try
            {
                // using statement automatically disposes object at end of scope, 
                // .dispose calls .actualdispose which calls .close() automatically
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (response == null)
                    {
                        throw new WebException(string.Format("{0}: Response is null", url));
                    }
                    // Any status other than 200 counts as a failure, so a 201 or 204 reply is
                    // thrown here rather than read.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // Throwing WebException inside the try sends these checks through the same
                        // catch, so they are logged too; they carry no Response, so the logged
                        // reason stays the default text.
                        throw new WebException(string.Format("{0}: request failed", url));
                    }
                    Stream responseStream = response.GetResponseStream();
                    if (responseStream == null)
                    {
                        throw new WebException(string.Format("{0}: ResponseStream is null", url));
                    }
                    using (StreamReader streamReader = new StreamReader(responseStream))
                    {
                        if (streamReader != null)
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
                return null;
            }
            catch (WebException ex)
            {
                // The data is only decoded as UTF-8 for the log text; nothing here writes it to
                // the request.
                string postData = data != null ? Encoding.UTF8.GetString(data) : "Not set.";
                string msg = string.Format("Request Method: {0}, Request Url: {1}, Request Data: {2}", method, url, postData);

                string reason = "No response data available (possible timeout).";
                WebResponse wr = ex.Response;
                if (wr != null)
                {
                    // When the server did reply, its error body replaces the default reason, so
                    // the log shows what the server said.
                    using (Stream rs = wr.GetResponseStream())
                    {
                        if (rs != null)
                        {
                            using (StreamReader sr = new StreamReader(rs))
                            {
                                if (sr != null)
                                {
                                    reason = sr.ReadToEnd();
                                }
                            }
                        }
                    }
                }

                Logging.WriteLog(userId, "HttpWebRequestExtensions.TryGetResponse", reason, msg, ex);

                // A bare throw keeps the original exception and stack trace for the caller after
                // logging.
                throw;
            }
        }
    }
}
