/*
 * Stand-in for the maker's service-to-service REST library (Peldera.MicroserviceCommunication), which
 * can't be had here. Only the members the cloud client (001) and the CLI (002) call: a fluent client
 * state that sends a bearer token, JSON bodies (Newtonsoft), raises non-allowed status codes as
 * exceptions and logs as its flags say. The HTTP work is RestSharp 106's.
 */
using System.Net;
using Newtonsoft.Json;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using RestSharp;
using RestSharp.Serialization;

namespace Peldera.MicroserviceCommunication.ApiClient
{
    public interface IMicroserviceRestClient
    {
        IMicroserviceRestClientState UseAuthorization(string token);
    }

    public sealed class MicroserviceRestClientOptions
    {
        /// <summary>Builds the RestClient for a base URL (e.g. to add a proxy).</summary>
        public Func<string, RestClient> RestClientFactory { get; set; } = baseUrl => new RestClient(baseUrl);

        public List<Action<IRestRequest>> RequestAdapters { get; } = new();
    }

    public interface IMicroserviceRestClientState
    {
        MicroserviceRestClientOptions Options { get; }
        IMicroserviceRestClientState WithoutErrorLogs();
        IMicroserviceRestClientState WithoutSuccessLogs();
        IMicroserviceRestClientState AllowStatusCodes(params HttpStatusCode[] statusCodes);
        Task<T> Get<T>(string url);
        Task<T> Get<T>(string baseUrl, string resource);
        Task<T> Post<T>(string baseUrl, IRestRequest request);
        Task Put(string baseUrl, string resource, Action<IRestRequest> requestAdapter);
    }

    /// <summary>A call answered with a status code that was not allowed, or that failed to complete.</summary>
    public sealed class MicroserviceRequestException : Exception
    {
        public MicroserviceRequestException(string message, HttpStatusCode statusCode, Exception innerException = null)
            : base(message, innerException) => StatusCode = statusCode;

        public HttpStatusCode StatusCode { get; }
    }

    public sealed class MicroserviceRestClient : IMicroserviceRestClient
    {
        public IMicroserviceRestClientState UseAuthorization(string token) => new MicroserviceRestClientState(token);
    }

    internal sealed class MicroserviceRestClientState : IMicroserviceRestClientState
    {
        private static readonly IExtendedLogger Logger = LogManager.GetLogger(typeof(MicroserviceRestClient));
        private readonly string _token;
        private readonly HashSet<HttpStatusCode> _allowedStatusCodes = new();
        private bool _errorLogs = true;
        private bool _successLogs = true;

        public MicroserviceRestClientState(string token) => _token = token;

        public MicroserviceRestClientOptions Options { get; } = new();

        public IMicroserviceRestClientState WithoutErrorLogs()
        {
            _errorLogs = false;
            return this;
        }

        public IMicroserviceRestClientState WithoutSuccessLogs()
        {
            _successLogs = false;
            return this;
        }

        public IMicroserviceRestClientState AllowStatusCodes(params HttpStatusCode[] statusCodes)
        {
            _allowedStatusCodes.UnionWith(statusCodes);
            return this;
        }

        public Task<T> Get<T>(string url) => Get<T>(url, string.Empty);

        public Task<T> Get<T>(string baseUrl, string resource) =>
            Execute<T>(baseUrl, new RestRequest(resource, Method.GET));

        public Task<T> Post<T>(string baseUrl, IRestRequest request)
        {
            request.Method = Method.POST;
            return Execute<T>(baseUrl, request);
        }

        public Task Put(string baseUrl, string resource, Action<IRestRequest> requestAdapter)
        {
            var request = new RestRequest(resource, Method.PUT);
            requestAdapter?.Invoke(request);
            return Execute<object>(baseUrl, request);
        }

        private async Task<T> Execute<T>(string baseUrl, IRestRequest request)
        {
            var client = Options.RestClientFactory(baseUrl);
            client.UseSerializer(() => new NewtonsoftRestSerializer());
            if (!string.IsNullOrEmpty(_token))
            {
                request.AddHeader("Authorization", $"Bearer {_token}");
            }

            foreach (var adapter in Options.RequestAdapters)
            {
                adapter(request);
            }

            var response = await client.ExecuteAsync(request);
            var uri = response.ResponseUri ?? client.BuildUri(request);

            if (response.IsSuccessful)
            {
                if (_successLogs)
                {
                    Logger.Debug($"{request.Method} {uri} answered {(int)response.StatusCode}");
                }

                return string.IsNullOrWhiteSpace(response.Content) ? default : JsonConvert.DeserializeObject<T>(response.Content);
            }

            if (response.ResponseStatus == ResponseStatus.Completed && _allowedStatusCodes.Contains(response.StatusCode))
            {
                return default;
            }

            var message = response.ResponseStatus == ResponseStatus.Completed
                ? $"{request.Method} {uri} answered {(int)response.StatusCode} {response.StatusDescription}: {response.Content}"
                : $"{request.Method} {uri} failed: {response.ErrorMessage}";
            if (_errorLogs)
            {
                Logger.Error(message, response.ErrorException);
            }

            throw new MicroserviceRequestException(message, response.StatusCode, response.ErrorException);
        }
    }

    /// <summary>JSON bodies and answers through Newtonsoft.</summary>
    internal sealed class NewtonsoftRestSerializer : IRestSerializer
    {
        public string ContentType { get; set; } = "application/json";
        public string[] SupportedContentTypes { get; } = { "application/json", "text/json", "*+json" };
        public DataFormat DataFormat => DataFormat.Json;
        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);
        public string Serialize(Parameter parameter) => JsonConvert.SerializeObject(parameter.Value);
        public T Deserialize<T>(IRestResponse response) => JsonConvert.DeserializeObject<T>(response.Content);
    }
}

namespace Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions
{
    public static class MicroserviceRestClientStateExtensions
    {
        /// <summary>Changes every request the state sends from now on (e.g. adds a query parameter).</summary>
        public static IMicroserviceRestClientState AddRestRequestAdapter(this IMicroserviceRestClientState state,
            Action<IRestRequest> requestAdapter)
        {
            state.Options.RequestAdapters.Add(requestAdapter);
            return state;
        }
    }
}

namespace Peldera.MicroserviceCommunication.Mvc.Autofac
{
    using Peldera.MicroserviceCommunication.ApiClient;

    public static class MicroserviceCommunicationRegistrationExtensions
    {
        public static global::Autofac.ContainerBuilder RegisterMicroserviceCommunication(this global::Autofac.ContainerBuilder builder)
        {
            global::Autofac.RegistrationExtensions.RegisterType<MicroserviceRestClient>(builder)
                .As<IMicroserviceRestClient>().SingleInstance();
            return builder;
        }
    }
}
