/*
 * Reply to Reserve, holding the booking value and its tickets, which stay null if the reply omits
 * them.
 */
using System.Collections.Generic;

namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPBookingResponse
    {
        public string booking { get; set; }
        public List<TPTicketResponse> tickets { get; set; }
    }
}
