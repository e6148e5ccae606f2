using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UninstallRec.Models;
using UninstallRec.Network;

namespace UninstallRec
{
    /// <summary>
    /// The base address is shared static state, so every call made after Configure or BaseUrl is
    /// set uses the new base.
    /// </summary>
    public static class ServiceApi
    {
        public const string DefaultBaseUrl = "https://service.example/api/";
        private static Uri _baseAddress = new Uri(DefaultBaseUrl, UriKind.Absolute);
        public const string CheckUninstallAdAvailablePath = "api/yg_config/checkUninstallAdAvailable";
        public const string GetBlacklistPath = "api/client/recommend/getBlacklist";
        public const string GetCandidatePluginsPath = "api/client/recommend/getCandidatePlugins";
        public const string RequestPluginRecommendationPath = "api/client/recommend/requestPluginRecommendation";

        public static string BaseUrl
        {
            get => _baseAddress.ToString();
            // CreateBaseAddress throws before the assignment, so an empty or relative value leaves
            // the previous base address in place.
            set => _baseAddress = CreateBaseAddress(value);
        }

        /// <summary>
        /// Set the API home page. Example: https://domain.com/api or https://domain.com/api/yj_env_xxx/.
        /// </summary>
        public static void Configure(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// Check whether the uninstall advertising provider is available.
        /// </summary>
        public static Task<HttpResponseMessage> CheckUninstallAdAvailableAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return PostJsonAsync(CheckUninstallAdAvailablePath, "{}", cancellationToken);
        }

        /// <summary>
        /// Check whether uninstall advertising can be displayed and return true/false only.
        /// </summary>
        public static async Task<bool> CheckUninstallAdAvailableBoolAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await CheckUninstallAdAvailableResultAsync(cancellationToken);
            // A null result or a missing flag both count as unavailable.
            return result?.IsAvailable == true;
        }

        /// <summary>
        /// Read the unified response data of /api/yg_config/checkUninstallAdAvailable.
        /// When a non-success HTTP response, an unreadable body or request failure occurs, an unavailable result is returned.
        /// </summary>
        public static async Task<CheckUninstallAdAvailableResult> CheckUninstallAdAvailableResultAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The response is disposed once the body has been read, so callers of this overload
            // never hold the HttpResponseMessage. The raw overload leaves disposal to its caller.
            using (var response = await CheckUninstallAdAvailableAsync(cancellationToken))
            {
                var apiResponse = await ReadApiResponseAsync<CheckUninstallAdAvailableResult>(response);
                // "Status != true" treats both false and a missing status as failure. A successful
                // status with no Data is also failure, so callers never get null.
                if (apiResponse?.Status != true || apiResponse.Data == null)
                {
                    return new CheckUninstallAdAvailableResult
                    {
                        IsAvailable = false,
                        Reason = apiResponse?.Message ?? "RequestFailed"
                    };
                }

                return apiResponse.Data;
            }
        }

        /// <summary>
        /// Get the client advertising/interception device blacklist.
        /// </summary>
        public static Task<HttpResponseMessage> GetBlacklistResponseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return PostJsonAsync(GetBlacklistPath, "{}", cancellationToken);
        }

        /// <summary>
        /// Read the unified response data of /api/client/recommend/getBlacklist.
        /// When a non-success HTTP response, an unreadable body or request failure occurs, an empty ClientBlacklistOutput is returned.
        /// </summary>
        public static async Task<ClientBlacklistOutput> GetBlacklistAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var response = await GetBlacklistResponseAsync(cancellationToken))
            {
                var apiResponse = await ReadApiResponseAsync<ClientBlacklistOutput>(response);
                // On failure a new empty output object is returned instead of null, so callers can
                // read it without null checks.
                return apiResponse?.Status == true && apiResponse.Data != null
                    ? apiResponse.Data
                    : new ClientBlacklistOutput();
            }
        }

        /// <summary>
        /// Get the list of formal packages available for plugin recommendations.
        /// </summary>
        public static Task<HttpResponseMessage> GetCandidatePluginsResponseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return PostJsonAsync(GetCandidatePluginsPath, "{}", cancellationToken);
        }

        /// <summary>
        /// Read the unified response data of /api/client/recommend/getCandidatePlugins.
        /// When a non-success HTTP response, an unreadable body or request failure occurs, an empty ClientPluginCandidateOutput is returned.
        /// </summary>
        public static async Task<ClientPluginCandidateOutput> GetCandidatePluginsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var response = await GetCandidatePluginsResponseAsync(cancellationToken))
            {
                var apiResponse = await ReadApiResponseAsync<ClientPluginCandidateOutput>(response);
                return apiResponse?.Status == true && apiResponse.Data != null
                    ? apiResponse.Data
                    : new ClientPluginCandidateOutput();
            }
        }

        /// <summary>
        /// Request real-time plugin recommendations after the user triggers uninstallation.
        /// </summary>
        public static Task<HttpResponseMessage> RequestPluginRecommendationResponseAsync(ClientPluginRecommendationRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null request is sent as a serialized default object, so the body is always JSON
            // and never the literal "null".
            var json = JsonConvert.SerializeObject(request ?? new ClientPluginRecommendationRequest());
            return PostJsonAsync(RequestPluginRecommendationPath, json, cancellationToken);
        }

        /// <summary>
        /// Read the unified response data of /api/client/recommend/requestPluginRecommendation.
        /// When a non-success HTTP response, an unreadable body or request failure occurs, an unassigned ClientPluginRecommendationOutput is returned.
        /// </summary>
        public static async Task<ClientPluginRecommendationOutput> RequestPluginRecommendationAsync(ClientPluginRecommendationRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var response = await RequestPluginRecommendationResponseAsync(request, cancellationToken))
            {
                var apiResponse = await ReadApiResponseAsync<ClientPluginRecommendationOutput>(response);
                // This follows the same rule as the availability check: anything short of a true
                // status with Data becomes an unassigned result.
                if (apiResponse?.Status != true || apiResponse.Data == null)
                {
                    return new ClientPluginRecommendationOutput
                    {
                        Assigned = false,
                        Reason = apiResponse?.Message ?? "RequestFailed"
                    };
                }

                return apiResponse.Data;
            }
        }

        /// <summary>
        /// Universal POST request. relativePath does not need to include the Api home page.
        /// </summary>
        public static Task<HttpResponseMessage> PostJsonAsync(string relativePath, string json, CancellationToken cancellationToken = default(CancellationToken))
        {
            return UninstallRecHttpClient.PostJsonAsync(BuildUri(relativePath), json, cancellationToken);
        }

        /// <summary>
        /// Universal GET request. relativePath does not need to include the Api home page.
        /// </summary>
        public static Task<HttpResponseMessage> GetAsync(string relativePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            return UninstallRecHttpClient.GetAsync(BuildUri(relativePath), cancellationToken);
        }

        public static Uri BuildUri(string relativePath)
        {
            // A blank path is rejected because resolving it would return the base address itself
            // and post to the API root.
            if (string.IsNullOrWhiteSpace(relativePath))
                throw new ArgumentException("Relative path cannot be empty.", nameof(relativePath));

            return new Uri(_baseAddress, relativePath.TrimStart('/'));
        }

        private static Uri CreateBaseAddress(string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentException("Base url cannot be empty.", nameof(baseUrl));

            if (!Uri.TryCreate(AppendTrailingSlash(baseUrl.Trim()), UriKind.Absolute, out var uri))
                throw new ArgumentException("Base url must be an absolute url.", nameof(baseUrl));

            return uri;
        }

        private static string AppendTrailingSlash(string value)
        {
            // The comparison is ordinal, so only a literal "/" counts as the trailing slash.
            return value.EndsWith("/", StringComparison.Ordinal) ? value : value + "/";
        }

        /// <summary>
        /// This never throws for a bad reply. A null or non-success response, a blank body, a JSON
        /// "null" literal or unparseable JSON all yield a fresh empty ServiceApiResponse. Callers
        /// treat that as failure because its Status is not true.
        /// </summary>
        private static async Task<ServiceApiResponse<T>> ReadApiResponseAsync<T>(HttpResponseMessage response)
        {
            if (response == null || !response.IsSuccessStatusCode)
                return new ServiceApiResponse<T>();

            // This runs only after the status check, so error bodies are never parsed.
            var content = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(content))
                return new ServiceApiResponse<T>();

            try
            {
                // DeserializeObject returns null for a "null" body, so the fallback keeps the
                // result non-null.
                return JsonConvert.DeserializeObject<ServiceApiResponse<T>>(content) ?? new ServiceApiResponse<T>();
            }
            catch
            {
                return new ServiceApiResponse<T>();
            }
        }
    }
}
