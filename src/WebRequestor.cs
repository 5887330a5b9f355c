/*
 * Sends HTTP requests through HttpWebRequest and returns the string produced by TryGetResponse.
 * Get, Post, Put and Delete each start from WebRequestorCore.CreateRequest; the write verbs share
 * WriteRequest, which sets the method from HttpRequestType, an optional content type and extra
 * headers, and writes any body. Every request ends in TryGetResponse with the user id, plus the
 * body when one was written.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.IO;
using System.Collections.Specialized;
using VeteransAffairs.Registries.BusinessManager;

namespace EFR_Lib
{
    internal static class WebRequestor
    {
        /// <summary>
        /// Runs once before WebRequestor is first used and sets the process-wide
        /// ServicePointManager protocols to TLS 1.1 and 1.2, which also applies to other
        /// HttpWebRequest traffic in the app domain.
        /// </summary>
        static WebRequestor()
        {
            ServicePointManager.SecurityProtocol = 
                SecurityProtocolType.Tls11
                | SecurityProtocolType.Tls12;
        }

        public static string Get(string requestUrl, string userId, string accept = WebConstants.JsonMimeType)
        {
            HttpWebRequest request = WebRequestorCore.CreateRequest(requestUrl);
            request.KeepAlive = true;
            request.Method = "GET";
            request.Accept = accept;
            return WebRequestorCore.GetResponse(request, userId);
        }

        /// <summary>
        /// Unlike the first Get, this overload can attach a client certificate and extra headers.
        /// </summary>
        public static string Get(
            string requestUrl, 
            X509Certificate2 certificate, 
            string userId, 
            NameValueCollection headersCollection = null, 
            string accept = WebConstants.JsonMimeType)
        {
            HttpWebRequest request = WebRequestorCore.CreateRequest(requestUrl);
            request.KeepAlive = true;
            request.Method = "GET";
            request.Accept = accept;

            // The callback accepts the server certificate only when SslPolicyErrors is None, so a
            // name mismatch or untrusted chain fails the request.
            request.ServerCertificateValidationCallback += delegate
                (object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            { return (sslPolicyErrors == SslPolicyErrors.None); };
            if (certificate != null)
            {
                request.ClientCertificates.Add(certificate);
            }

            // HasKeys is false for an empty collection, so no headers are added then.
            if (headersCollection != null && headersCollection.HasKeys())
            {
                request.Headers.Add(headersCollection);
            }

            return WebRequestorCore.GetResponse(request, userId);
        }

        public static string Post(string requestUrl, byte[] data, 
            string userId, NameValueCollection headersCollection = null, 
            string contentType = WebConstants.JsonMimeType)
        {
            return WriteRequest(requestUrl, HttpRequestType.Post, data, contentType, userId, headersCollection);
        }

        public static string Put(string requestUrl, byte[] data, 
            string userId, NameValueCollection headersCollection = null, 
            string contentType = WebConstants.JsonMimeType)
        {
            return WriteRequest(requestUrl, HttpRequestType.Put, data, contentType, userId, headersCollection);
        }

        public static string Delete(string requestUrl, string userId, NameValueCollection headersCollection = null)
        {
            return WriteRequest(requestUrl, HttpRequestType.Delete, null, null, userId, headersCollection);
        }

        static string WriteRequest(string requestUrl, HttpRequestType type, byte[] data, string contentType, string userId, NameValueCollection headersCollection = null)
        {
            HttpWebRequest request = WebRequestorCore.CreateRequest(requestUrl);
            request.KeepAlive = true;
            // The enum name becomes the method via ToString(), so HttpRequestType.Post gives
            // "Post".
            request.Method = type.ToString();
            // Delete passes null here, leaving ContentType unset.
            if (contentType != null)
            {
                request.ContentType = contentType;
            }

            if (headersCollection != null && headersCollection.HasKeys())
            {
                request.Headers.Add(headersCollection);
            }

            // ContentLength is taken from the array so the declared size matches the bytes
            // written; disposing the stream finishes the body before the response is read, and
            // Delete, with no body, skips both.
            if (data != null)
            {
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                return WebRequestorCore.GetResponse(request, userId, data);
            }

            return WebRequestorCore.GetResponse(request, userId);
        }
    }

    internal class WebRequestorCore
    {
        internal static HttpWebRequest CreateRequest(
            string requestUrl)
        {
            // The cast gives null when the URL's scheme makes Create return a non-HTTP request,
            // and that case becomes a WebException naming the URL.
            HttpWebRequest request = WebRequest.Create(requestUrl) as HttpWebRequest;
            if (request == null)
            {
                throw new WebException(string.Format("{0}: failed to create web request", requestUrl));
            }
            return request;
        }
        /// <summary>
        /// Both overloads call the TryGetResponse extension; this one passes null for the data.
        /// </summary>
        internal static string GetResponse(
            WebRequest request, string userId)
        {
            return request.TryGetResponse(userId, null);
        }

        internal static string GetResponse(
            WebRequest request, string userId, byte[] data)
        {
            return request.TryGetResponse(userId, data);
        }
    }
}
