/*
 * Reads a JWT's exp claim and turns it from Unix seconds into a local DateTime for the
 * authentication manager's expiry checks; any decoding failure yields DateTime.MinValue instead.
 */
using System;
using JWT;
using JWT.Algorithms;
using JWT.Exceptions;
using JWT.Serializers;
using Core.Contract.LicenseCenter.ConcurrentLicense.Authorization;
namespace Core.Service.LicenseCenter.ConcurrentLicense.Authorization
{
    public class JWTService : IJWTService
    {
        private readonly IJwtAlgorithm _algorithm = new HMACSHA256Algorithm(); 
        private readonly IJsonSerializer _serializer = new JsonNetSerializer();
        private readonly IDateTimeProvider _provider = new UtcDateTimeProvider();
        private readonly IBase64UrlEncoder _urlEncoder = new JwtBase64UrlEncoder();

        public DateTime GetExpireDateTime(string accessToken)
        {
            try
            {
                // A new validator and decoder are built on every call from the shared serializer,
                // UTC clock, URL encoder and HMAC-SHA256 algorithm.
                var validator = new JwtValidator(_serializer, _provider);
                var decoder = new JwtDecoder(_serializer, validator, _urlEncoder, _algorithm);

                var result = decoder.DecodeToObject<JwtToken>(accessToken);
                // exp counts seconds since the Unix epoch in UTC, and LocalDateTime shifts it to
                // the machine's time zone so it compares directly with DateTime.Now.
                var dtDateTime = DateTimeOffset.FromUnixTimeSeconds(result.exp);
                return dtDateTime.LocalDateTime;
            }
            catch (TokenExpiredException)
            {
                // An expired or unverifiable token maps to DateTime.MinValue, which the
                // authentication manager treats as due for refresh.
                return DateTime.MinValue;
            }
            catch (SignatureVerificationException)
            {
                return DateTime.MinValue;
            }
            catch (Exception e)
            {
                // Any other error is also shown in a WPF message box before DateTime.MinValue is
                // returned.
                System.Windows.MessageBox.Show(e.ToString()); 
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Only the exp claim is mapped from the payload.
        /// </summary>
        public class JwtToken
        {
            public long exp { get; set; }
        }
    }
}
