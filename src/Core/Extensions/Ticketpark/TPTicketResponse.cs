/*
 * Ticket returned in a reservation reply, with its own pid and code alongside show, price and
 * sector.
 */
namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPTicketResponse
    {
        public string pid { get; set; }
        public string show { get; set; }
        public string price { get; set; }
        public string sector { get; set; }
        public string code { get; set; }
    }
}
