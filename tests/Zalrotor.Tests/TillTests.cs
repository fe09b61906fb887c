using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ticketpark.StandIn;
using Xunit;
using Zalrotor.Core.Definitions;
using Zalrotor.Core.Extensions.Ticketpark;
using Zalrotor.Core.Helpers;
using Zalrotor.Core.Services;
using Zalrotor.Pos;
using Zalrotor.Pos.Extension.Ticketpark;
using Zalrotor.Pos.ViewModel;

namespace Zalrotor.Tests
{
    /// <summary>
    /// The till's Ticketpark jobs, through the command as Program makes it, against the stand-in;
    /// the dialogs answer as a cashier would.
    /// </summary>
    public class TillTests : IDisposable
    {
        private readonly TicketparkStandIn _standIn;
        private readonly string _dataFile = Path.GetTempFileName();
        private readonly ConnectTicketparkCommand _command;
        private readonly MainViewModel _viewModel;
        private readonly List<string> _messages = new List<string>();
        private readonly Queue<DateTime> _days = new Queue<DateTime>();
        private List<GenericDisplayable> _tiles;
        private bool _answer = true;

        public TillTests()
        {
            _standIn = StandIns.Start(TimeSpan.FromHours(1), out var url);
            File.WriteAllText(_dataFile, File.ReadAllText("data.json").Replace("http://127.0.0.1:8085", url));
            _command = Program.StartTill(_dataFile, out _viewModel);
            MessageBoxViewModel.ShowDialog = x =>
            {
                _messages.Add(x.Message);
                return _answer;
            };
            // Dequeue throws on an empty queue, so a test fails if it raises more date prompts
            // than it queued days.
            DateInputViewModel.ShowDialog = x => _days.Dequeue();
        }

        public void Dispose()
        {
            _command.Dispose();
            _standIn.Dispose();
            File.Delete(_dataFile);
        }

        private void PickTile(int id)
        {
            SelectionTileViewModel.ShowDialog = x =>
            {
                // Keeps the offered tiles for the asserts; the returned id picks a tile, and id 0
                // is the "Select other date" tile.
                _tiles = x.Items;
                return id;
            };
        }

        private async Task Reserve(string showPid, params int[] quantities)
        {
            MultiselectListViewModel.ShowDialog = x =>
            {
                for (int i = 0; i < quantities.Length; i++)
                {
                    x.Items[i].SelectedQuantity = quantities[i];
                }
                return true;
            };
            // Tile ids start at 1, so the show's zero-based index is shifted by one; an unknown
            // pid gives -1 + 1 = 0, the other-date tile.
            PickTile(_standIn.Shows.FindIndex(x => x.Pid == showPid) + 1);
            await _command.ReserveTickets(await _command.GetShow());
        }

        [Fact]
        public async Task ChoosingAShow()
        {
            PickTile(2);

            var show = await _command.GetShow();

            Assert.Equal("Nutcracker", show.name);
            Assert.Equal(4, _tiles.Count);
            Assert.Equal($"Winter Gala {DateTime.Today.ToShortDateString()}{Environment.NewLine}Today{Environment.NewLine}Available 40/40", _tiles[0].Title);
            Assert.Equal(0, _tiles[3].Id);
            Assert.Equal("Select other date", _tiles[3].Title);
        }

        [Fact]
        public async Task ChoosingAnotherDay()
        {
            // A day without shows asks whether to search another; yes asks for the day again.
            PickTile(0);
            // The first queued day finds nothing and produces the single message; the second day
            // finds the concert.
            _days.Enqueue(DateTime.Today.AddDays(5));
            _days.Enqueue(DateTime.Today.AddDays(10));

            var show = await _command.GetShow();

            Assert.Equal("New Year Concert", show.name);
            Assert.StartsWith("No events found between", Assert.Single(_messages));

            // With No as the answer, the same empty day makes GetShow return null.
            _answer = false;
            _days.Enqueue(DateTime.Today.AddDays(5));
            Assert.Null(await _command.GetShow());
        }

        [Fact]
        public async Task ReservingTickets()
        {
            // More than the show's seats left in all is refused.
            await Reserve("S2", 20, 11);
            // 20 + 11 = 31 is more than the 30 seats S2 has left (27 after the three tickets
            // below), so no line is added.
            Assert.Empty(_viewModel.PosTransaction.TransactionArticles);

            await Reserve("S2", 2, 1);

            var lines = _viewModel.PosTransaction.TransactionArticles;
            var show = _standIn.Shows[1];
            Assert.Equal($"Parterre adult - Nutcracker {show.Start:dd.MM.yy HH:mm}-22:00", lines[0].Title);
            // Each ticket becomes its own line, two at 45 and one at 20, so quantities 2 and 1
            // give three lines.
            Assert.Equal(new[] { 45m, 45m, 20m }, lines.Select(x => x.Price));
            Assert.All(lines, x => Assert.Equal(UnitQuantityModes.ReadOnly, x.UnitQuantityMode));
            Assert.Equal("S2", lines[2].GetTicketReservation().show);
            Assert.Equal(27, _standIn.Available(show));
            // The show's product without a till article is named, the others still offered.
            Assert.Contains(_messages, x => x.Contains("'104'"));

            // A second reservation on the same sale adds to its booking.
            await Reserve("S1", 1);
            var booking = _viewModel.PosTransaction.ExtJson.FromJson<string>("ticketpark_booking");
            Assert.Equal(4, Assert.Single(_standIn.Bookings).Value.Tickets.Count);
            Assert.Equal(booking, _standIn.Bookings.Keys.Single());
            // lines is the same live collection read earlier, so it now also holds the S1 ticket.
            Assert.Equal(4, lines.Count);
        }

        /// <summary>
        /// Waits, at most ten seconds, for the command's fire-and-forget handlers.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));
        }

        private TicketparkStandIn.Booking PaySale()
        {
            // The booking is looked up before Pay because a handler may replace PosTransaction
            // once the payment executes.
            var booking = _standIn.Bookings[_viewModel.PosTransaction.ExtJson.FromJson<string>("ticketpark_booking")];
            _viewModel.Pay();
            WaitFor(() => booking.Paid);
            return booking;
        }

        [Fact]
        public async Task ConfirmingOnPay()
        {
            await Reserve("S2", 2, 1);
            var sale = _viewModel.PosTransaction;
            // The cashier starts the next sale before the confirmation runs.
            _viewModel.OnAfterTransactionExecuted += (x, result) => _viewModel.NewSale();

            var booking = PaySale();

            // 110 = 45 + 45 + 20.
            Assert.Equal(110, booking.AmountPaid);
            using (var service = new TransactionService())
            {
                // Reading the sale back from storage shows that switching to a new sale kept its
                // three lines and booking id.
                var stored = await service.GetById(sale.Id);
                Assert.Equal(3, stored.TransactionArticles.Count);
                Assert.NotNull(stored.ExtJson.FromJson<string>("ticketpark_booking"));
            }
        }

        [Fact]
        public async Task CancellingOnAnnulation()
        {
            await Reserve("S2", 2, 1);
            PaySale();
            var paidId = _viewModel.PosTransaction.Id;
            // The cashier starts the next sale before the cancellation runs.
            Core.Transactions.PosTransaction annulation = null;
            // Attached only after PaySale, so paying does not start a new sale; it captures the
            // annulation for the asserts.
            _viewModel.OnAfterTransactionExecuted += (x, result) => { annulation = x; _viewModel.NewSale(); };

            _viewModel.Annul();

            Assert.Equal(paidId, annulation.AnnulationTransactionId);
            // The annulation mirrors the paid lines: -(45 + 45 + 20) = -110.
            Assert.Equal(-110, annulation.TransactionArticles.Sum(x => x.Price));
            // The cancellation finishes in the background, and S2 returns from 27 to its full 30
            // seats.
            WaitFor(() => _standIn.Available(_standIn.Shows[1]) == 30);
        }

        [Fact]
        public async Task FreeingASingleTicket()
        {
            await Reserve("S2", 2, 1);
            var lines = _viewModel.PosTransaction.TransactionArticles;
            var line = lines[2];

            // No keeps the line and its ticket.
            _answer = false;
            _viewModel.Remove(line);
            Assert.Equal(3, lines.Count);
            Assert.Equal(27, _standIn.Available(_standIn.Shows[1]));

            _answer = true;
            _viewModel.Remove(line);
            Assert.Equal(2, lines.Count);
            // The removed line's reservation pid finds its ticket in the booking; the ticket is
            // marked cancelled while the booking stays, and one seat comes back, 27 to 28.
            var ticket = _standIn.Bookings.Values.Single().Tickets.Single(x => x.Pid == line.GetTicketReservation().pid);
            Assert.True(ticket.Cancelled);
            Assert.Equal(28, _standIn.Available(_standIn.Shows[1]));

            // Without the command nothing handles the removal: the line leaves.
            _command.Dispose();
            _viewModel.Remove(lines[0]);
            Assert.Single(lines);
        }
    }
}
