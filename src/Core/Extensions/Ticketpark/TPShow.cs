/*
 * Show record deserialized by GetShows, carrying timing, capacity, availability, its remote pid
 * and its event.
 */
using System;

namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPShow
    {
        /// <summary>
        /// Never filled from JSON by GetShows, which sets it to 1-based positions that restart on
        /// every call.
        /// </summary>
        public int? temp_id { get; set; }
        public string name { get; set; }
        public DateTime start { get; set; }
        public DateTime end { get; set; }
        public int capacity { get; set; }
        public int available { get; set; }
        public string image { get; set; }
        public TPIdentifier ticketpark_data { get; set; }
        public TPEvent @event { get; set; }
    }
}
