using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Zalrotor.Core.Helpers
{
    /// <summary>
    /// Keeps one HttpClient per cache key, so that connections are reused.
    /// </summary>
    public static class HttpClientFactory
    {
        private static readonly ConcurrentDictionary<string, HttpClient> _clients = new ConcurrentDictionary<string, HttpClient>();

        /// <param name="setup">Run once on a new client, after the configuration is applied.</param>
        /// <param name="key">Without one, the configuration itself is the key.</param>
        public static HttpClient GetOrCreate(HttpClientConfiguration configuration, Action<HttpClient> setup = null, string key = null)
        {
            key = key ?? $"{configuration.BaseAddress}|{configuration.AcceptApplicationJson}|{configuration.AuthenticationUserName}|{configuration.AuthenticationPassword}";
            return _clients.GetOrAdd(key, _ =>
            {
                var client = new HttpClient { BaseAddress = configuration.BaseAddress };
                if (configuration.AcceptApplicationJson)
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                }
                if (configuration.AuthenticationUserName != null)
                {
                    var credentials = Encoding.UTF8.GetBytes($"{configuration.AuthenticationUserName}:{configuration.AuthenticationPassword}");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credentials));
                }
                setup?.Invoke(client);
                return client;
            });
        }
    }
}
