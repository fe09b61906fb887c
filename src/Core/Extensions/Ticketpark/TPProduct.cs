/*
 * Product record whose numeric fields are nullable, so values absent from the JSON stay null
 * instead of becoming zero.
 */
namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPProduct
    {
        public string product_id { get; set; }
        public string name { get; set; }
        public int? price { get; set; }
        public double? vat { get; set; }
        public int? order { get; set; }
        public TPPrice ticketpark_data { get; set; }
    }
}
