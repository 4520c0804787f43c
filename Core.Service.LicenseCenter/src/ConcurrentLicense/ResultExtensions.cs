/*
 * Turns an HTTP response body into the shared result types by reading it as a string and
 * deserializing it with System.Text.Json. Property names match case-insensitively and reference
 * handling is Preserve, so $id and $ref metadata in the body is understood.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Core.Contract.LicenseCenter.ConcurrentLicense.Response;

namespace Core.Service.LicenseCenter.ConcurrentLicense
{
    internal static class ResultExtensions
    {
        internal static async Task<Result<T>> ToResult<T>(this HttpResponseMessage response)
        {
            var jsonString = await response.Content.ReadAsStringAsync();
            // An empty or malformed body makes Deserialize throw JsonException, and a literal JSON
            // null returns null.
            var deserializedResult = JsonSerializer.Deserialize<Result<T>>(jsonString, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true, ReferenceHandler = ReferenceHandler.Preserve });
            return deserializedResult;
        }

        internal static async Task<ResultBase> ToResult(this HttpResponseMessage response)
        {
            var jsonString = await response.Content.ReadAsStringAsync();
            var deserializedResult = JsonSerializer.Deserialize<ResultBase>(jsonString, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true, ReferenceHandler = ReferenceHandler.Preserve });
            return deserializedResult;
        }
    }
}
