/*
 * JSON body for Reserve; tickets starts as an empty list, so a new request never has null tickets.
 */
using System.Collections.Generic;

namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPBookingRequest
    {
        public string booking { get; set; }
        public List<TPTicket> tickets { get; set; } = new List<TPTicket>();
    }
}
