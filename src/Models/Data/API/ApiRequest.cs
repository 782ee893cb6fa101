using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using RestSharp;
using Xamarin.Forms;

namespace DorraTra.Models.Data.API
{
    // The base of every ...Request: its public properties are POSTed as JSON to {base address}/{route} and the JSON answer is read as TResponse.
    // Route: the request's full class name less "DorraTra.Models." and less the "Request" at its end, dots as slashes
    // (DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.ByStatus.Open.Request -> Data/API/TRO/Endpoints/ShipmentManifestHeader/ByStatus/Open,
    //  DorraTra.Models.Authenticate.NfcRequest -> Authenticate/Nfc).
    // Navision requests go to the NavApiConnection, all others to the ApiConnection, both kept in Application.Current.Properties.
    public abstract class ApiRequest<TResponse>
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        [JsonIgnore]
        public HttpStatusCode StatusCode { get; private set; }

        // timeout in milliseconds, 0 = the default timeout. Throws when no answer came; a bool TResponse is whether the server said OK.
        public async Task<TResponse> GetResponseAsync(int timeout = 0)
        {
            var options = new RestClientOptions();
            if (timeout > 0)
                options.Timeout = TimeSpan.FromMilliseconds(timeout);

            using var client = new RestClient(options);
            var request = new RestRequest(BaseUrl() + "/" + Route(), Method.Post);
            request.AddStringBody(JsonSerializer.Serialize(this, GetType(), jsonOptions), ContentType.Json);

            var response = await client.ExecuteAsync(request);
            StatusCode = response.StatusCode;
            if (response.StatusCode == 0)
                throw response.ErrorException ?? new WebException(response.ErrorMessage);

            if (typeof(TResponse) == typeof(bool))
                return (TResponse)(object)(response.StatusCode == HttpStatusCode.OK);
            if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                return default;
            return JsonSerializer.Deserialize<TResponse>(response.Content, jsonOptions);
        }

        private string Route()
        {
            var name = GetType().FullName.Replace('+', '.').Substring("DorraTra.Models.".Length);
            return name.Substring(0, name.Length - "Request".Length).TrimEnd('.').Replace('.', '/');
        }

        private string BaseUrl()
        {
            var properties = Application.Current?.Properties ?? new Dictionary<string, object>();
            properties.TryGetValue(GetType().Namespace.StartsWith("DorraTra.Models.Data.API.Navision") ? "navApiConnection" : "apiConnection", out var connection);
            return connection switch
            {
                NavApiConnection nav => nav.BaseUrl,
                ApiConnection api => api.BaseUrl,
                _ => ApiConnection.Live().BaseUrl
            };
        }
    }
}
