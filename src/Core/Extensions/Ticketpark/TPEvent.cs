/*
 * Event data nested in a show: name, image and remote pid.
 */
namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPEvent
    {
        public string name { get; set; }
        public string image { get; set; }
        public TPIdentifier ticketpark_data { get; set; }
    }
}
