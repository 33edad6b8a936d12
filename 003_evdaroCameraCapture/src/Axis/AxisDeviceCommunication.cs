/*
 * Queries a device over HTTP at a given host, authenticating with the username and password
 * through one shared HttpClientHandler. GetSupportedVapixAsync issues a GET to param.cgi and
 * returns the raw body text. GetSerialnumberAsync posts a JSON request to basicdeviceinfo.cgi,
 * deserializes the reply into AxisResponse<AxisResponseProperties> and returns
 * Data.List.SerialNumber. Each request builds a short-lived HttpClient over the shared handler.
 * HTTP status codes are never checked, so an error body is processed just like a success body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace evdaro.CameraCapture.Axis
{
    public class AxisDeviceCommunication
    {
        private readonly string Host;
        private readonly string Username;
        private readonly string Password;
        /// <summary>
        /// Shared by all requests and never disposed by them; it carries the credentials that
        /// answer the device's authentication challenges.
        /// </summary>
        private readonly HttpClientHandler HttpMessageHandler;

        public AxisDeviceCommunication(string host, string username, string password)
        {
            this.Host = host;
            this.Username = username;
            this.Password = password;

            this.HttpMessageHandler = new HttpClientHandler();
            this.HttpMessageHandler.Credentials = new NetworkCredential(username, password);
        }

        public async Task<string> GetSupportedVapixAsync()
        {
            HttpResponseMessage response = await this.GetAsync("/axis-cgi/param.cgi?action=list&group=Properties.API.HTTP.Version");
            return await response.Content.ReadAsStringAsync();

        }

        /// <summary>
        /// disposeHandler is false, so disposing the client at the end of the using block leaves
        /// the shared handler and its credentials usable for the next call.
        /// </summary>
        private async Task<HttpResponseMessage> GetAsync(string uri)
        {
            // https://learn.microsoft.com/en-us/aspnet/web-api/overview/advanced/calling-a-web-api-from-a-net-client

            using (var client = new HttpClient(this.HttpMessageHandler, false))
            {
                client.BaseAddress = new Uri($"http://{this.Host }");

                HttpResponseMessage response = await client.GetAsync(uri);
                return response;
            }
        }

        private async Task<HttpResponseMessage> PostAsync(string uri, string payload)
        {
            // https://learn.microsoft.com/en-us/aspnet/web-api/overview/advanced/calling-a-web-api-from-a-net-client

            using (var client = new HttpClient(this.HttpMessageHandler, false))
            {
                client.BaseAddress = new Uri($"http://{this.Host}");
                // The body is sent as UTF-8 with content type application/json, which the JSON CGI
                // endpoint expects.
                var httpContent = new StringContent(payload, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(uri, httpContent);
                return response;
            }
        }

        public async Task<string> GetSerialnumberAsync()
        {
            // JSON request invoking the getAllProperties method at apiVersion 1.0.
            string payload = "{\r\n  \"apiVersion\": \"1.0\",\r\n  \"context\": \"IDCamPro\",\r\n  \"method\": \"getAllProperties\"\r\n}";
            AxisResponse<AxisResponseProperties> response = await this.PostAsync<AxisResponse<AxisResponseProperties>>("/axis-cgi/basicdeviceinfo.cgi", payload);
            // If the device answers with an error object and no data, Data is null and this line
            // throws NullReferenceException.
            return response.Data.List.SerialNumber;
        }

        /// <summary>
        /// Reads the body as bytes, decodes it as UTF-8 and deserializes it. Default
        /// System.Text.Json matching is case-sensitive, so the JsonPropertyName attributes must
        /// match the reply's keys exactly. Invalid JSON throws JsonException, and a literal null
        /// body returns null.
        /// </summary>
        private async Task<T> PostAsync<T>(string uri, string payload)
        {
            // https://learn.microsoft.com/en-us/aspnet/web-api/overview/advanced/calling-a-web-api-from-a-net-client

            var response = await this.PostAsync(uri, payload);
            var responsebody = await response.Content.ReadAsByteArrayAsync();

            return JsonSerializer.Deserialize<T>(Encoding.UTF8.GetString(responsebody));
        }
    }

    public class AxisResponseProperties
    {
        [JsonPropertyName("propertyList")]
        public AxisResponseProperties2 List { get; set; }
    }

    public class AxisResponseProperties2
    {
        [JsonPropertyName("ProdShortName")]
        public string ProdShortName { get; set; }
        [JsonPropertyName("SerialNumber")]
        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// Envelope of a JSON reply; normally either Data or Error is filled, and a missing one stays
    /// null.
    /// </summary>
    public class AxisResponse<T>
    {
        [JsonPropertyName("apiVersion")]
        public string ApiVersion { get; set; }
        [JsonPropertyName("context")]
        public string Context { get; set; }
        [JsonPropertyName("data")]
        public T Data { get; set; }
        [JsonPropertyName("error")]
        public AxisError Error { get; set; }
    }

    public class AxisError
    {
        /// <summary>
        /// Parameterless constructor that the deserializer uses to create the object before setting
        /// properties.
        /// </summary>
        public AxisError() {}

        [JsonPropertyName("code")]
        public int Code { get; set; }
        [JsonPropertyName("message")]
        public string Message { get; set; }
    }
}
