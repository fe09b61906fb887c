using System;

namespace Zalrotor.Core.Helpers
{
    public class HttpClientConfiguration
    {
        public Uri BaseAddress { get; set; }
        public bool AcceptApplicationJson { get; set; }
        /// <summary>
        /// With AuthenticationPassword, sent as Basic credentials when set.
        /// </summary>
        public string AuthenticationUserName { get; set; }
        public string AuthenticationPassword { get; set; }
    }
}
