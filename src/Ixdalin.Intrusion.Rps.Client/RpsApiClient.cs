/*
 * Calls the RPS REST API over HTTP with a bearer token obtained through the OAuth password grant.
 * The operation groups built in the constructor each hold this client and send every request
 * through SendAsync, which uses the cached token or first signs in via GetTokenAsync. Request
 * bodies and answers are JSON with web defaults, and answers are read as an RpsApiResponse
 * envelope. A 401 clears the cached token, so the following call signs in again, while the failing
 * call still throws through EnsureSuccessAsync.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Rps.Client.Models;
using Microsoft.Rest;

namespace Ixdalin.Intrusion.Rps.Client
{
    /// <summary>
    ///     The HTTP client of the RPS REST API. Signs in with the OAuth password grant on first use and again after a 401.
    /// </summary>
    public class RpsApiClient : IRpsApiClient
    {
        /// <summary>
        /// Web defaults give camelCase property names on write and case-insensitive name matching
        /// on read; the same options serve request bodies and answers.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private readonly HttpClient _httpClient;
        private readonly string _authorityUrl;
        private readonly string _userName;
        private readonly string _password;
        /// <summary>
        /// Cached bearer token; null before the first sign-in and again after a 401 answer.
        /// </summary>
        private string _token;

        /// <summary>
        ///     Creates a client of the RPS API.
        /// </summary>
        /// <param name="address">The RPS API base url.</param>
        /// <param name="authorityUrl">The OAuth token url.</param>
        /// <param name="userName">The RPS user.</param>
        /// <param name="password">The RPS password.</param>
        /// <exception cref="ArgumentNullException">When any parameter is null or empty.</exception>
        public RpsApiClient(string address, string authorityUrl, string userName, string password)
        {
            // Empty strings are rejected for the two urls, while userName and password are only
            // checked for null, so empty credentials pass.
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (string.IsNullOrEmpty(authorityUrl))
            {
                throw new ArgumentNullException(nameof(authorityUrl));
            }

            _userName = userName ?? throw new ArgumentNullException(nameof(userName));
            _password = password ?? throw new ArgumentNullException(nameof(password));
            _authorityUrl = authorityUrl;
            _httpClient = new HttpClient { BaseAddress = new Uri(address.TrimEnd('/') + "/") };

            // Each group gets this client, so all routes share its base address and cached token.
            Subscriptions = new SubscriptionsOperations(this);
            ScheduledTasks = new ScheduledTasksOperations(this);
            Panels = new PanelsOperations(this);
            Users = new UsersOperations(this);
            Areas = new AreasOperations(this);
            PointProfiles = new PointProfilesOperations(this);
            Points = new PointsOperations(this);
            AuthorityLevel = new AuthorityLevelOperations(this);
            UserGroups = new UserGroupsOperations(this);
            Languages = new LanguagesOperations(this);
        }

        /// <inheritdoc />
        public SubscriptionsOperations Subscriptions { get; }

        /// <inheritdoc />
        public ScheduledTasksOperations ScheduledTasks { get; }

        /// <inheritdoc />
        public PanelsOperations Panels { get; }

        /// <inheritdoc />
        public UsersOperations Users { get; }

        /// <inheritdoc />
        public AreasOperations Areas { get; }

        /// <inheritdoc />
        public PointProfilesOperations PointProfiles { get; }

        /// <inheritdoc />
        public PointsOperations Points { get; }

        /// <inheritdoc />
        public AuthorityLevelOperations AuthorityLevel { get; }

        /// <inheritdoc />
        public UserGroupsOperations UserGroups { get; }

        /// <inheritdoc />
        public LanguagesOperations Languages { get; }

        /// <summary>
        ///     Sends a request with the bearer token and reads the answer.
        /// </summary>
        /// <exception cref="HttpOperationException">On a non-success status code.</exception>
        /// <exception cref="TaskCanceledException">On a timeout.</exception>
        internal async Task<RpsApiResponse<T>> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken)
        {
            // GetTokenAsync stores the token in _token as well as returning it, so later calls
            // skip the sign-in.
            var token = _token ?? await GetTokenAsync(cancellationToken);
            using var request = new HttpRequestMessage(method, path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null)
            {
                // The runtime type is passed so the properties of the actual model are written
                // rather than those of object.
                request.Content = JsonContent.Create(body, body.GetType(), options: _jsonOptions);
            }

            using var response = await _httpClient.SendAsync(request, cancellationToken);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Cleared before EnsureSuccessAsync throws, so the next request signs in again
                // instead of reusing the rejected token.
                _token = null;
            }

            await EnsureSuccessAsync(response, cancellationToken);
            return await response.Content.ReadFromJsonAsync<RpsApiResponse<T>>(_jsonOptions, cancellationToken);
        }

        private async Task<string> GetTokenAsync(CancellationToken cancellationToken)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = _userName,
                ["password"] = _password
            });
            // The token request carries no Authorization header; a relative authority url resolves
            // against the base address, an absolute one is used as is.
            using var response = await _httpClient.PostAsync(_authorityUrl, form, cancellationToken);
            await EnsureSuccessAsync(response, cancellationToken);

            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
            // GetProperty throws KeyNotFoundException when the answer has no access_token
            // property.
            return _token = json.RootElement.GetProperty("access_token").GetString();
        }

        private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (!response.IsSuccessStatusCode)
            {
                // The error body is read before throwing so callers can inspect it through the
                // exception's Response wrapper.
                var content = await response.Content.ReadAsStringAsync(cancellationToken);
                throw new HttpOperationException($"Operation returned an invalid status code '{response.StatusCode}'")
                {
                    Response = new HttpResponseMessageWrapper(response, content)
                };
            }
        }
    }
}
