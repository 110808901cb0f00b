/*
 * HTTP client for the app's web API, with one HttpClient built from the configured base address.
 * GetAsync sends a GET and turns the JSON body into T, while SendAsync posts JSON in any method
 * and converts error statuses into exceptions. Both write the bearer token, UserName and other
 * headers into the shared client's DefaultRequestHeaders before sending, so those values apply to
 * every later request on this instance. Requests go to "api/" plus the command, relative to the
 * base address.
 */
using BRADAVEL.App.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using HttpMethod = System.Net.Http.HttpMethod;
using System.Text;

namespace BRADAVEL.App.Services
{
    public sealed class WebApiClient : IDisposable
    {
        /// <summary>
        /// One client for the whole instance; its default headers are rewritten by each call.
        /// </summary>
        private readonly HttpClient _client;
        private readonly IAuthentication _authentication;
        /// <summary>
        /// Read once, when the type is first used; settings changed later are not picked up.
        /// </summary>
        private static readonly string WebApiUrl = SettingsHelper.WebApiUrl;
        private bool _disposedValue;

        private HttpClient CreateHttpClient()
        {
            // Every request advertises application/x-protobuf in its Accept header.
            var client = new HttpClient(new HttpClientHandler())
            {
                BaseAddress = new Uri(WebApiUrl),
                DefaultRequestHeaders =
                {
                    Accept =
                    {
                        new MediaTypeWithQualityHeaderValue("application/x-protobuf")
                    }
                }
            };
            return client;
        }

        /// <summary>
        /// The flag makes repeated Dispose calls a no-op after the HttpClient has been released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _client?.Dispose();
                }
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Without authentication, requests carry no Authorization or UserName header.
        /// </summary>
        public WebApiClient()
        {
            _client = CreateHttpClient();
        }

        public WebApiClient(IAuthentication authentication)
        {
            _client = CreateHttpClient();
            _authentication = authentication;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Sets the headers, sends the GET and chains deserialization, returning a task that holds
        /// the parsed body.
        /// </summary>
        public Task<T> GetAsync<T>(string cmd, IDictionary<string, object> parameters = null, CancellationToken token = default)
        {
            if (_authentication != null)
            {
                // Blocks the calling thread until a valid authentication is available; a null
                // result leaves the token and user name empty.
                var authentication = _authentication.GetValidAuthenticationAsync(false).Result;
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authentication?.AccessToken);
                // Headers.Add appends a value, so the old UserName is removed first to leave only
                // one.
                _client.DefaultRequestHeaders.Remove("UserName");
                _client.DefaultRequestHeaders.Add("UserName", authentication?.Username);
            }
            // Same remove-then-add step, replacing the locale header with the current CultureName
            // setting.
            _client.DefaultRequestHeaders.Remove("LocaleCode");
            _client.DefaultRequestHeaders.Add("LocaleCode", SettingsHelper.Get("CultureName").ToString());

            // ResponseHeadersRead completes once headers arrive, and the body is read by
            // DeserializeAsync. The status code is not checked, so an error body is also handed to
            // the deserializer. Unwrap flattens the nested task, and a failed GET faults it
            // through t.Result.
            return _client.GetAsync(CreateRequestUri(cmd, parameters), HttpCompletionOption.ResponseHeadersRead, token)
                .ContinueWith(t => DeserializeAsync<T>(t.Result))
                .Unwrap();
        }

        /// <summary>
        /// Returns a task completed by HandleResponseCompletion rather than the raw HttpClient
        /// task, so error statuses become exceptions.
        /// </summary>
        public Task<HttpResponseMessage> SendAsync<T>(string cmd, object content, HttpMethod method,
            CancellationToken cancellationToken = default) 
        {
            if (_authentication != null)
            {
                var authentication = _authentication.GetValidAuthenticationAsync(false).Result;
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authentication?.AccessToken);
                _client.DefaultRequestHeaders.Remove("UserName");
                _client.DefaultRequestHeaders.Add("UserName", authentication?.Username);
            }

            // Lets the response be translated before the caller's task completes.
            var tcs = new TaskCompletionSource<HttpResponseMessage>();
            var requestContent = CreateRequestContent(content);
            // No query parameters are sent here; any data travels in the JSON body.
            var request = new HttpRequestMessage(method, CreateRequestUri(cmd,null))
            {
                Content = requestContent
            };
            _client.SendAsync(request, cancellationToken)
                .ContinueWith(t => HandleResponseCompletion(t, tcs));

            return tcs.Task;
        }

        /// <summary>
        /// Builds "api/cmd" plus an optional query string; cmd "items" with page 2 and name "a b"
        /// gives "api/items?page=2&amp;name=a%20b". Null values are dropped and keys are inserted
        /// unescaped.
        /// </summary>
        private string CreateRequestUri(string cmd, IDictionary<string, object> parameters)
        {
            var sb = new StringBuilder("api/" + cmd);
            // An empty or null dictionary adds no "?".
            if (parameters != null && parameters.Any())
            {
                var queryString = string.Join("&", parameters
                    .Where(p => p.Value != null)
                    .Select(p => $"{p.Key}={ConvertQueryParameterValue(p.Value)}"));
                sb.Append("?" + queryString);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats one value for the query string using the invariant culture, so results do not
        /// depend on the device locale.
        /// </summary>
        private string ConvertQueryParameterValue(object value)
        {
            var type = value.GetType();
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(DateTime))
            {
                // Keeps only the date part in year-month-day form, dropping the time.
                return ((DateTime)value).ToString("yyyy-MM-dd");
            }
            if (type == typeof(decimal))
            {
                // Invariant formatting always uses "." as the decimal separator.
                return ((decimal)value).ToString(CultureInfo.InvariantCulture);
            }
            // Everything else is converted to invariant text and then percent-escaped.
            return Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Serializes content with Newtonsoft into an application/json body; a null encoding lets
        /// StringContent use UTF-8.
        /// </summary>
        private HttpContent CreateRequestContent(object content)
        {
            if (content != null)
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(content);
                return new StringContent(json, encoding: null, mediaType: "application/json");
            }
            // A null content yields a request with no body.
            return null;
        }

        /// <summary>
        /// Maps the finished HTTP task onto tcs in this order: canceled, faulted, error status,
        /// then success. 302 Found counts as success.
        /// </summary>
        private static void HandleResponseCompletion(Task<HttpResponseMessage> task,
            TaskCompletionSource<HttpResponseMessage> tcs)
        {
            if (task.IsCanceled)
            {
                tcs.TrySetCanceled();
            }
            else if (task.IsFaulted)
            {
                // task.Exception is the AggregateException that wraps the underlying network
                // error.
                tcs.TrySetException(task.Exception);
            }
            else if (!task.Result.IsSuccessStatusCode && task.Result.StatusCode!=HttpStatusCode.Found)
            {
                if (task.Result.StatusCode == HttpStatusCode.Forbidden)
                {
                    if (!string.IsNullOrWhiteSpace(task.Result.ReasonPhrase))
                    {
                        // A 403 with a reason phrase becomes a message prefixed by the marker
                        // "###forbidden###".
                        var exception = new Exception($"###forbidden###{task.Result.ReasonPhrase}");
                        tcs.TrySetException(exception);
                    }
                    else
                    {
                        // Without a reason phrase, the response body is read synchronously and
                        // used as the message.
                        tcs.TrySetException(new Exception(task.Result.Content.ReadAsStringAsync().Result));
                    }
                }
                else if (task.Result.Content?.Headers.ContentType?.MediaType.Equals("application/json") == true)
                {
                    // tcs completes later, once the JSON body has been read.
                    task.Result.Content.ReadAsStringAsync().ContinueWith(t2 =>
                    {
                        try
                        {
                            // Uses the body's "reason" property when present, otherwise the reason
                            // phrase; a body that is not a JSON object fails the cast and falls to
                            // the catch.
                            var exceptionResult = (JObject)JsonConvert.DeserializeObject(t2.Result);
                            tcs.TrySetException(new Exception(exceptionResult?["reason"]?.ToString() ?? task.Result.ReasonPhrase));
                        }
                        catch (Exception)
                        {
                            tcs.TrySetException(new Exception(task.Result.ReasonPhrase));
                        }
                    });
                }
                else
                {
                    // Other error responses carry only the reason phrase.
                    tcs.TrySetException(new Exception(task.Result.ReasonPhrase));
                }
            }
            else if (task.IsCompleted)
            {
                tcs.TrySetResult(task.Result);
            }
        }

        /// <summary>
        /// Reads the whole body as text and deserializes it into T with Newtonsoft.
        /// </summary>
        private Task<T> DeserializeAsync<T>(HttpResponseMessage response) 
        {
            return response.Content.ReadAsStringAsync()
                .ContinueWith(t =>
                    {
                        // Because of OnlyOnRanToCompletion, a failed or canceled read skips this
                        // step, and the returned task ends canceled.
                        return JsonConvert.DeserializeObject<T>(t.Result);
                    },
                    TaskContinuationOptions.OnlyOnRanToCompletion);
        }
    }
}
