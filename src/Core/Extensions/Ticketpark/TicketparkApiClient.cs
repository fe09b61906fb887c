/*
 * Talks to a remote JSON booking API over HTTP, using a bearer token obtained with a password
 * grant. The public booking methods build request paths and pass them to the generic Get, Post,
 * Delete and Patch helpers, each of which takes its client from GetHttpClient. The shared
 * _accessToken is fetched lazily on first use and replaced by RefreshToken. Each helper answers an
 * Unauthorized status by refreshing once and retrying with autoRefreshToken false. Failures in the
 * booking methods are logged and come back as empty lists, null or false rather than as
 * exceptions.
 */
using Zalrotor.Core.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TicketparkApiClient
    {
        /// <summary>
        /// Bearer token shared by every request; it stays empty until the first GetHttpClient or
        /// RefreshToken call and is overwritten on each successful refresh.
        /// </summary>
        private string _accessToken;
        private string _url;
        private string _clientKey;
        private string _clientSecret;
        private string _username;
        private string _password;
        private string _host;
        /// <summary>
        /// Passes the six connection values from the settings to the main constructor; a null
        /// settings object throws before any field is set.
        /// </summary>
        public TicketparkApiClient(TicketparkExtensionSettings settings):this(settings.Url, settings.Host, settings.ClientKey, settings.ClientSecret, settings.Username, settings.Password)
        {}

        LogManager _log = new LogManager(typeof(TicketparkApiClient));

        /// <summary>
        /// Besides storing the credentials, it sets two process-wide ServicePointManager switches,
        /// so every connection in the process is affected, and every new instance sets them again;
        /// assigning Tls12 replaces the enabled protocol set rather than adding to it.
        /// </summary>
        public TicketparkApiClient(string url,string host, string clientKey, string clientSecret, string username, string password)
        {
            _url = url;
            _host = host;
            _clientKey = clientKey;
            _clientSecret = clientSecret;
            _username = username;
            _password = password;
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

       

        /// <summary>
        /// Returns a cached client whose default Authorization header carries the current token.
        /// When no token is held yet, it blocks on RefreshToken, run through Task.Run so its
        /// continuations stay off a caller's synchronization context while Wait blocks. The cache
        /// key ends with the token, so clients built with different tokens sit under separate
        /// entries.
        /// </summary>
        private HttpClient GetHttpClient()
        {
            if (string.IsNullOrEmpty(_accessToken))
            {
                var t = Task.Run(() => this.RefreshToken());
                t.Wait();
            }
            return HttpClientFactory.GetOrCreate(new HttpClientConfiguration()
            {
                BaseAddress = new Uri(_url),
                AcceptApplicationJson = true
            }, x =>
            {
                x.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            }, $"TicketparkApiClient_{_accessToken}");
        }

        /// <summary>
        /// Both bounds are sent as timestamps without offset or fractional seconds, so the DateTime
        /// Kind is not conveyed. Get yields null on any failure, and that null becomes an empty
        /// list here.
        /// </summary>
        public async Task<IEnumerable<TPShow>> GetShows(DateTime from, DateTime to)
        {
            try
            {
                var fromString = from.ToString("yyyy-MM-ddTHH:mm:ss");
                var toString = to.ToString("yyyy-MM-ddTHH:mm:ss");
                var shows = await Get<IEnumerable<TPShow>>($"/zalrotor/hosts/{_host}/shows/?from={fromString}&to={toString}");
                if(shows == null)
                {
                    return new List<TPShow>();
                }
                // Numbers shows in response order: three shows get temp_id 1, 2 and 3, and the
                // next call starts again at 1, so the ids only identify a show within one result.
                // Newtonsoft materializes the sequence as a list, so the assigned ids survive in
                // the returned object.
                int id = 1;
                foreach (var show in shows)
                {
                    show.temp_id = id++;
                }
                return shows;
            }catch(Exception ex)
            {
                _log.LogError("GetShows", ex);
                return new List<TPShow>();
            }
        }

        public async Task<IEnumerable<TPShowItem>> GetShowItems(string showId)
        {
            try
            {
                // When Get returns null, reading products throws and the catch turns that into an
                // empty list; a reply without products returns null instead.
                var items = await Get<TPShowItems>($"/zalrotor/hosts/{_host}/shows/{showId}/items/");
                return items.products;
            }
            catch (Exception ex)
            {
                _log.LogError("GetShowItems", ex);
                return new List<TPShowItem>();
            }
        }

        public async Task<TPBookingResponse> Reserve(TPBookingRequest request)
        {
            try
            {
                // Null means the call failed, was refused or threw, so callers must check it
                // before reading tickets.
                return await Post<TPBookingResponse, TPBookingRequest>($"/zalrotor/hosts/{_host}/reserve", request);
            }
            catch (Exception ex)
            {
                _log.LogError("Reserve", ex);
                return null;
            }
        }

        public async Task<bool> ConfirmReservation(TPBookingConfirmation confirmation)
        {
            try
            {
                // Type inference selects the single-type Post overload, so only the status counts
                // and any reply body is discarded.
                return await Post($"/zalrotor/hosts/{_host}/confirm", confirmation);
            }
            catch (Exception ex)
            {
                _log.LogError("ConfirmReservation", ex);
                return false;
            }
        }

        public async Task<bool> CancelReservation(string booking)
        {
            try
            {
                // Unlike the show and reservation calls, the cancellation paths carry no host
                // segment.
                return await this.Delete($"/bookings/{booking}");
            }catch(Exception ex)
            {
                _log.LogError("CancelReservation", ex);
                return false;
            }
        }

        public async Task<bool> CancelTicket(string ticket)
        {
            try
            {
                return await this.Delete($"/tickets/{ticket}");
            }
            catch (Exception ex)
            {
                _log.LogError("CancelTicket", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the request as UTF-8 JSON and deserializes a successful body into TResponse. An
        /// Unauthorized reply triggers one token refresh and one retry with autoRefreshToken false,
        /// which limits the recursion to a single extra call. Any other status, a failed refresh or
        /// a second Unauthorized is logged and yields default. Exceptions are not caught here; the
        /// booking methods catch them.
        /// </summary>
        public async Task<TResponse> Post<TResponse, TRequest>(string resourceUri, TRequest request, bool autoRefreshToken = true)
        {
            var client = this.GetHttpClient();
            var response = await client.PostAsync(resourceUri, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));
            if (response.IsSuccessStatusCode)
            {
                // Get the response content and parse it.
                var responseString = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<TResponse>(responseString);
                return responseModel;
            }
            else if (autoRefreshToken && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (await RefreshToken())
                {
                    return await this.Post<TResponse,TRequest>(resourceUri, request, false);
                }
            }
            _log.LogError($"POST {resourceUri} returned {response.StatusCode} reason {response.ReasonPhrase}");
            return default(TResponse);
        }

        /// <summary>
        /// Same flow as the generic Post, but it reports only whether the final status was a
        /// success.
        /// </summary>
        public async Task<bool> Post<TRequest>(string resourceUri, TRequest request, bool autoRefreshToken = true)
        {
            var client = this.GetHttpClient();
            var response = await client.PostAsync(resourceUri, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else if (autoRefreshToken && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (await RefreshToken())
                {
                    return await this.Post(resourceUri, request, false);
                }
            }
            _log.LogError($"POST {resourceUri} returned {response.StatusCode} reason {response.ReasonPhrase}");
            return false;
        }

        /// <summary>
        /// Unlike the other helpers, it wraps the whole exchange in a catch, so network and parse
        /// errors also come back as default, logged with the path.
        /// </summary>
        public async Task<TResponse> Get<TResponse>(string resourceUri, bool autoRefreshToken=true)
        {
            try
            {
                
                var client = this.GetHttpClient();
                var response = await client.GetAsync(resourceUri);
                if (response.IsSuccessStatusCode)
                {
                    // Get the response content and parse it.
                    var responseString = await response.Content.ReadAsStringAsync();
                    var responseModel = JsonConvert.DeserializeObject<TResponse>(responseString);
                    return responseModel;
                }
                else if (autoRefreshToken && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (await RefreshToken())
                    {
                        return await this.Get<TResponse>(resourceUri, false);
                    }
                }
                _log.LogError($"GET {resourceUri} returned {response.StatusCode} reason {response.ReasonPhrase}");
            }
            catch (Exception ex)
            {
                _log.LogError($"GET {resourceUri}", ex);
            }
            return default(TResponse);
        }

        /// <summary>
        /// Returns true for any success status, with the same single refresh and retry on
        /// Unauthorized; exceptions reach the caller.
        /// </summary>
        public async Task<bool> Delete(string resourceUri, bool autoRefreshToken = true)
        {
            var client = this.GetHttpClient();
            var response = await client.DeleteAsync(resourceUri);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else if (autoRefreshToken && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (await RefreshToken())
                {
                    return await this.Delete(resourceUri, false);
                }
            }
            _log.LogError($"DELETE {resourceUri} returned {response.StatusCode} reason {response.ReasonPhrase}");
            return false;
        }

        /// <summary>
        /// The retry on Unauthorized goes through the recursive call, which builds a new request
        /// message, because an HttpRequestMessage cannot be sent twice.
        /// </summary>
        public async Task<bool> Patch<TRequest>(string resourceUri, TRequest payload, bool autoRefreshToken = true)
        {
            var client = this.GetHttpClient();
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), resourceUri);
            request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

            var response = await client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else if (autoRefreshToken && response.StatusCode== HttpStatusCode.Unauthorized)
            {
                if(await RefreshToken())
                {
                    return await this.Patch<TRequest>(resourceUri, payload, false);
                }
            }
            _log.LogError($"PATCH {resourceUri} returned {response.StatusCode} reason {response.ReasonPhrase}");
            return false;
        }

        /// <summary>
        /// Requests a token with the password grant, on a separate client that uses the client key
        /// and secret as its authentication credentials. Only the access_token field of the reply
        /// is read; if it is absent, _accessToken becomes null and the next GetHttpClient call
        /// tries again. A non-success status returns false without logging, while an exception is
        /// logged first.
        /// </summary>
        public async Task<bool> RefreshToken()
        {
            try
            {
                var client = HttpClientFactory.GetOrCreate(new HttpClientConfiguration()
                {
                    BaseAddress = new Uri(_url),
                    AcceptApplicationJson = true,
                    AuthenticationUserName = _clientKey,
                    AuthenticationPassword = _clientSecret
                });
                var loginModel = new { username = _username, password = _password, grant_type = "password" };
                var response = await client.PostAsync("/oauth/v2/token", new StringContent(JsonConvert.SerializeObject(loginModel), Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    // Get the response content and parse it.
                    var responseString = await response.Content.ReadAsStringAsync();
                    var responseModel = JsonConvert.DeserializeObject<dynamic>(responseString);
                    _accessToken = responseModel.access_token;
                    return true;
                }
            }catch(Exception ex)
            {
                _log.LogError("RefreshToken", ex);
            }
            return false;
        }
    }
}
