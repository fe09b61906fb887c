/*
 * One line of a reservation request: the show, price and sector values, and a quantity.
 */
namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPTicket
    {
        public string show { get; set; }
        public string price { get; set; }
        public string sector { get; set; }
        public int quantity { get; set; }
    }
}
