/*
 * Holds the pid read from nested ticketpark_data objects in shows and events.
 */
namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPIdentifier
    {
        public string pid { get; set; }
    }
}
