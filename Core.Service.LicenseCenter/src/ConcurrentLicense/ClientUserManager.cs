/*
 * Talks to the license server over HTTP for this machine: it activates, keeps alive and
 * deactivates the client user, keyed by the hardware id from the license manager, and fetches the
 * client license information. The shared HttpClient takes its base address from the license server
 * URL whenever the license manager raises LicenseLoaded, so a license must be loaded before the
 * relative paths below can resolve. Before each request a token is refreshed and set as the
 * default Bearer header. Failures become failed results carrying the exception text instead of
 * being thrown, and a failed license-information fetch becomes an empty response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Core.Common;
using Core.Contract.LicenseCenter;
using Core.Contract.LicenseCenter.ConcurrentLicense;
using Core.Contract.LicenseCenter.ConcurrentLicense.Authorization;
using Core.Contract.LicenseCenter.ConcurrentLicense.Response;

namespace Core.Service.LicenseCenter.ConcurrentLicense
{
    public class ClientUserManager : IClientUserManager
    {
        /// <summary>
        /// Relative paths, resolved against the BaseAddress taken from the license server URL.
        /// </summary>
        private const string ActivateUserUrl = "/api/v1/clientUser/activate";

        private const string DeactivateUserUrl = "/api/v1/clientUser/deactivate";

        private const string GetLicenseInformationUrl = "/api/v1/license/getClientLicenseInformation";

        private const string KeepAliveUserUrl = "/api/v1/clientUser/alive";

        private readonly IAuthenticationManager _authenticationManager;

        private readonly ILicenseManager _licenseManager;

        private readonly HttpClient _httpClient;

        public ClientUserManager()
        {
            _authenticationManager = AutofacDependencyInjector.ResolveService<IAuthenticationManager>();
            _licenseManager = AutofacDependencyInjector.ResolveService<ILicenseManager>();
            _httpClient = AutofacDependencyInjector.ResolveService<HttpClient>();
            // Each license load points the client at the server URL from the license; an empty URL
            // leaves the previous BaseAddress as it was.
            _licenseManager.LicenseLoaded += (sender, args) =>
            {
                var licenseServerUrl = _licenseManager.GetLicenseServerUrl();
                if (string.IsNullOrEmpty(licenseServerUrl))
                {
                    return;
                }

                _httpClient.BaseAddress = new Uri(licenseServerUrl);
            };
        }

        /// <summary>
        /// The token is set on the shared client's default headers, so it also applies to every
        /// later request until the next refresh replaces it.
        /// </summary>
        private async Task CheckAuthorization()
        {
            var result = await _authenticationManager.TryRefreshToken();
            if (!result.Succeeded && string.IsNullOrEmpty(result.Data))
            {
                return;
            }

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.Data);
        }
        /// <summary>
        /// Builds an unsuccessful ResultBase whose only message is the given text.
        /// </summary>
        private IResultBase FailResult(string message)
        {
            return new ResultBase() { Succeeded = false, Messages = new() { message } };
        }

        public async Task<IResultBase> ActivateAsync()
        {
            try
            {
                await CheckAuthorization();
                // The body is serialized as JSON with the hardware id plus the current OS user
                // name and machine name.
                var response = await _httpClient.PostAsJsonAsync(ActivateUserUrl, new
                {
                    HardwareId = _licenseManager.GetHardwareId(),
                    UserName = Environment.UserName,
                    MachineName = Environment.MachineName
                });

                // Any status other than 200 is thrown so the catch below reports the status and
                // body, e.g. "NotFound-<body>".
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    throw new Exception($"{response.StatusCode}-{content}");
                }

                // A 200 body is parsed as a ResultBase, so the server's own Succeeded flag and
                // messages are passed back unchanged.
                return await response.ToResult();
            }
            catch (Exception exception)
            {
                return FailResult(exception.ToString());
            }
        }

        public async Task<IResultBase> DeactivateAsync()
        {
            try
            {
                await CheckAuthorization();
                // The hardware id travels in the query string of a GET, and the response body is
                // parsed as a result whatever its status code.
                return await (await _httpClient.GetAsync($"{DeactivateUserUrl}?hardwareId={_licenseManager.GetHardwareId()}")).ToResult();
            }
            catch (Exception exception)
            {
                return FailResult(exception.ToString());
            }
        }

        public async Task<ClientLicenseInfoResponse> GetLicenseInformationAsync()
        {
            try
            {
                await CheckAuthorization();
                // GetFromJsonAsync throws on a non-success status or unreadable JSON; either way
                // the caller gets an empty response object rather than an error.
                return await _httpClient.GetFromJsonAsync<ClientLicenseInfoResponse>(GetLicenseInformationUrl);
            }
            catch
            {
                return new ClientLicenseInfoResponse();
            }
        }

        public async Task<IResultBase> KeepAliveAsync()
        {
            try
            {
                await CheckAuthorization();
                // Same hardware-id query as deactivation, but a non-200 status becomes a failed
                // result as in ActivateAsync.
                var response = await _httpClient.GetAsync($"{KeepAliveUserUrl}?hardwareId={_licenseManager.GetHardwareId()}");
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    throw new Exception($"{response.StatusCode}-{content}");
                }

                return await response.ToResult();
            }
            catch (Exception exception)
            {
                return FailResult(exception.ToString());
            }
        }
    }
}
