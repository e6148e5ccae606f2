/*
 * Static helpers that send GET and POST requests through one shared HttpClient whose pipeline
 * starts with UninstallRecHeaderHandler, so each request made here gets the header step. String
 * URIs go through CreateUri, the Uri overloads build an HttpRequestMessage, and every path ends in
 * SendAsync on the shared client. CreateClient is also public for callers that want their own
 * client with the same handler, optionally over a custom inner handler.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UninstallRec.Network
{
    public static class UninstallRecHttpClient
    {
        /// <summary>
        /// Built once, when the class is first used, and reused by all static send calls; nothing
        /// here disposes it.
        /// </summary>
        private static readonly HttpClient DefaultClient = CreateClient();

        public static HttpClient CreateClient()
        {
            return new HttpClient(new UninstallRecHeaderHandler());
        }

        public static HttpClient CreateClient(HttpMessageHandler innerHandler)
        {
            return new HttpClient(new UninstallRecHeaderHandler(innerHandler));
        }

        public static Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default)
        {
            return DefaultClient.SendAsync(request, cancellationToken);
        }

        public static Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken = default)
        {
            return GetAsync(CreateUri(requestUri), cancellationToken);
        }

        public static Task<HttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken = default)
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, requestUri), cancellationToken);
        }

        public static Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken = default)
        {
            return PostAsync(CreateUri(requestUri), content, cancellationToken);
        }

        public static Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken = default)
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = content
            }, cancellationToken);
        }

        public static Task<HttpResponseMessage> PostJsonAsync(string requestUri, string json, CancellationToken cancellationToken = default)
        {
            return PostJsonAsync(CreateUri(requestUri), json, cancellationToken);
        }

        public static Task<HttpResponseMessage> PostJsonAsync(Uri requestUri, string json, CancellationToken cancellationToken = default)
        {
            // A null json is sent as an empty UTF-8 body with content type application/json,
            // rather than failing.
            return PostAsync(requestUri, new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json"), cancellationToken);
        }

        private static Uri CreateUri(string requestUri)
        {
            if (string.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentException("Request uri cannot be empty.", nameof(requestUri));
            }

            // Blank or whitespace strings are rejected before parsing; any other string is parsed
            // as absolute or relative, and a malformed one throws UriFormatException from the Uri
            // constructor.
            return new Uri(requestUri, UriKind.RelativeOrAbsolute);
        }
    }
}
