/*
 * JSON body posted to confirm a reserved booking, with the amount paid.
 */
namespace Zalrotor.Core.Extensions.Ticketpark
{
    public class TPBookingConfirmation
    {
        public string booking { get; set; }
        public double amount_paid { get; set; }
    }
}
