using System;
using System.Linq;
using System.Threading.Tasks;
using Ticketpark.StandIn;
using Xunit;
using Zalrotor.Core.Extensions.Ticketpark;

namespace Zalrotor.Tests
{
    public class TicketparkApiClientTests : IDisposable
    {
        private TicketparkStandIn _standIn;
        private string _url;

        public TicketparkApiClientTests()
        {
            _standIn = StandIns.Start(TimeSpan.FromHours(1), out _url);
        }

        public void Dispose()
        {
            _standIn.Dispose();
        }

        private TicketparkApiClient Client(string password = "till-password")
        {
            return new TicketparkApiClient(_url, "zalrotor", "till-key", "till-secret", "till", password);
        }

        [Fact]
        public async Task ShowsOfAWindowAreNumberedInOrder()
        {
            var shows = (await Client().GetShows(DateTime.Today, DateTime.Today.AddDays(7))).ToList();

            Assert.Equal(new[] { "Winter Gala", "Nutcracker", "Late Jazz" }, shows.Select(x => x.name));
            // The shows of the window are numbered 1, 2, 3 in the order they are listed.
            Assert.Equal(new int?[] { 1, 2, 3 }, shows.Select(x => x.temp_id));
            Assert.Equal("S2", shows[1].ticketpark_data.pid);
        }

        [Fact]
        public async Task ReservationIsConfirmedAndCancelled()
        {
            var client = Client();
            var request = new TPBookingRequest();
            request.tickets.Add(new TPTicket { show = "S1", sector = "parterre", price = "adult", quantity = 2 });

            var reservation = await client.Reserve(request);

            Assert.Equal(2, reservation.tickets.Count);
            // Every item of S1 reports 38: the two reserved tickets come off a seat count of 40
            // that the show's items share, and the 40 after cancelling confirms this.
            Assert.All(await client.GetShowItems("S1"), x => Assert.Equal(38, x.available));
            Assert.True(await client.ConfirmReservation(new TPBookingConfirmation { booking = reservation.booking, amount_paid = 50 }));
            Assert.True(_standIn.Bookings[reservation.booking].Paid);
            Assert.Equal(50, _standIn.Bookings[reservation.booking].AmountPaid);
            Assert.True(await client.CancelReservation(reservation.booking));
            Assert.All(await client.GetShowItems("S1"), x => Assert.Equal(40, x.available));
            Assert.False(await client.CancelReservation("unknown"));
        }

        [Fact]
        public async Task LoginFailuresAndLapsedTokens()
        {
            // A refused login gives an empty show list.
            Assert.Empty(await Client("wrong").GetShows(DateTime.Today, DateTime.Today.AddDays(7)));

            // A lapsed token is refreshed once and the call repeated.
            _standIn.Dispose();
            _standIn = StandIns.Start(TimeSpan.FromSeconds(2), out _url);
            var client = Client();
            Assert.Equal(3, (await client.GetShowItems("S1")).Count());
            // After 2.5 s the first token has lapsed; the second call still succeeds and
            // TokensIssued is 2, so exactly one new login happened before the call was repeated.
            await Task.Delay(TimeSpan.FromSeconds(2.5));
            Assert.Equal(3, (await client.GetShowItems("S1")).Count());
            Assert.Equal(2, _standIn.TokensIssued);
        }
    }
}
