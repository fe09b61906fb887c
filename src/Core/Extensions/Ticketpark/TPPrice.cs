/*
 * Sector and price strings nested in a product's ticketpark_data.
 */
namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPPrice
    {
        public string sector { get; set; }
        public string price { get; set; }
    }
}
