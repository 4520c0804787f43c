/*
 * Gets a bearer token from the license server and keeps it current. Login posts credentials and
 * stores the returned token pair, with an expiry read from the token by the JWT service.
 * TryRefreshToken then returns the stored token, or swaps it for a new pair once it is within a
 * minute of expiring. Both paths require the license manager to report a valid license. Requests
 * use relative paths that resolve against the base address set when LicenseLoaded fires, so Login
 * must succeed before a refresh can happen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Core.Contract.LicenseCenter;
using Core.Contract.LicenseCenter.ConcurrentLicense.Authorization;
using Core.Contract.LicenseCenter.ConcurrentLicense.Response;
using Core.Common;
namespace Core.Service.LicenseCenter.ConcurrentLicense.Authorization
{
    public class AuthenticationManager : IAuthenticationManager
    {
        /// <summary>
        /// Credential body posted to the token endpoint by Login.
        /// </summary>
        private class TokenRequest
        {
            [Required]
            public string Email { get; set; }
            [Required]
            public string Password { get;set; }
        }

        /// <summary>
        /// Body for the refresh endpoint, carrying both the current access token and its refresh
        /// token.
        /// </summary>
        private class RefreshTokenRequest
        {
            [Required]
            public string RefreshToken { get; set; }
            [Required]
            public string Token { get; set; }
        }

        /// <summary>
        /// Token pair as read from the server; TokenExpiryTime is overwritten locally from the
        /// token's own exp claim after each login or refresh.
        /// </summary>
        private class TokenResponse
        {
            public string RefreshToken { get; set; }
            public string Token { get; set; }
            public DateTime TokenExpiryTime { get; set; }
        }

        private const string GetRefreshTokenUrl = "api/identity/token/refresh";
        private const string GetTokenUrl = "api/identity/token";
        private const string InvalidLicenseServerUrlMessage = "Cannot found valid license server url";
        private readonly IJWTService _jwtService;
        private readonly ILicenseManager _licenseManager;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Latest token pair; null until Login succeeds, and replaced only by a successful login or
        /// refresh.
        /// </summary>
        private TokenResponse _tokenResponse;

        public AuthenticationManager()
        {
            _jwtService = AutofacDependencyInjector.ResolveService<IJWTService>();
            _licenseManager = AutofacDependencyInjector.ResolveService<ILicenseManager>();
            _httpClient = AutofacDependencyInjector.ResolveService<HttpClient>();
            // Sets the base that the relative endpoint paths resolve against; an empty license
            // server URL leaves the previous base address, if any, in place.
            _licenseManager.LicenseLoaded += (sender, args) =>
            {
                var licenseServerUrl = _licenseManager.GetLicenseServerUrl();
                if (string.IsNullOrEmpty(licenseServerUrl))
                    return;
                _httpClient.BaseAddress = new Uri(licenseServerUrl);
            };
        }

        private IResultBase FailResult(string message)
        {
            return new ResultBase
            {
                Succeeded = false,
                Messages = new List<string> { message }
            };
        }

        /// <summary>
        /// Exchanges the stored pair for a new one, and is reached only after TryRefreshToken has
        /// checked that _tokenResponse is not null. Unlike Login, HTTP and result failures are
        /// thrown rather than returned, so callers of TryRefreshToken receive them as exceptions.
        /// </summary>
        private async Task<IResult<string>> RefreshToken()
        {
            // An invalid license gives a result whose Succeeded is left unset, carrying the same
            // message Login uses.
            if (_licenseManager.GetLicenseStatus() != LicenseStatusEnum.Valid)
                return new Result<string> { Messages = new List<string> { InvalidLicenseServerUrlMessage } };
            var result = await _httpClient.PostAsJsonAsync(GetRefreshTokenUrl,
                new RefreshTokenRequest { Token = _tokenResponse.Token, RefreshToken = _tokenResponse.RefreshToken });
            Result<TokenResponse> refreshToken;
            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception($"{result.StatusCode}-{await result.Content.ReadAsStringAsync()}");
            }
            refreshToken = await result.ToResult< TokenResponse>();
            
            if (!refreshToken.Succeeded)
                throw new ApplicationException("Something went wrong during the refresh token action \r\n" + string.Join(",",refreshToken.Messages));
            
            refreshToken.Data.TokenExpiryTime = _jwtService.GetExpireDateTime(refreshToken.Data.Token);

            _tokenResponse = refreshToken.Data;

            return new Result<string> {Succeeded = true, Data = _tokenResponse.Token};
        }

        public async Task<IResultBase> Login(string email, string password)
        {
            try
            {
                if (_licenseManager.GetLicenseStatus() != LicenseStatusEnum.Valid)
                    return FailResult(InvalidLicenseServerUrlMessage);
                var result = await _httpClient.PostAsJsonAsync(GetTokenUrl, new TokenRequest { Email = email, Password = password });
                Result<TokenResponse> token;
                if (result.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception($"{result.StatusCode}-{await result.Content.ReadAsStringAsync()}");
                } 
                token = await result.ToResult< TokenResponse>();
                
                // A failed server result is returned as it is and leaves any earlier token in
                // place.
                if (!token.Succeeded)
                    return token;
                
                token.Data.TokenExpiryTime = _jwtService.GetExpireDateTime(token.Data.Token);

                _tokenResponse = token.Data;

                return new ResultBase() {Succeeded = true};
            }
            catch (Exception e)
            {
                // Any exception, including the non-OK status thrown above, becomes a failed result
                // holding the full exception text.
                return FailResult(e.ToString());
            }
        }

        public async Task<IResult<string>> TryRefreshToken()
        {
            if (_tokenResponse == null)
            {
                return new Result<string> { Messages = new List<string> { "There isn't any token Response" } };
            }
            
            // Both sides are local time. For example, an expiry of 10:00:30 with now at 09:59:45
            // gives 0.75 minutes, so the token is refreshed. A token the JWT service could not
            // read has expiry DateTime.MinValue, which gives a large negative value and forces a
            // refresh.
            if ((_tokenResponse.TokenExpiryTime - DateTime.Now).TotalMinutes <= 1)
            {
                return await RefreshToken();
            }
            return new Result<string> { Succeeded = true, Data = _tokenResponse.Token };
        }
    }
}
