/*
 * Items reply for one show, listing each product id with its available count.
 */
using System.Collections.Generic;

namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPShowItems
    {
        public List<TPShowItem> products { get; set; }
    }

    public class TPShowItem
    {
        public string product_id { get; set; }
        public int available { get; set; }
    }
}
