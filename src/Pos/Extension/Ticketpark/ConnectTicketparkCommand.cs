/*
 * Links point-of-sale transactions to an external ticket booking API through a client built from
 * the stored extension settings. Executing the command fetches the shows in a date range and lets
 * the user pick one. It then reserves the chosen ticket quantities and adds one transaction
 * article per returned ticket. The booking ID is kept in the current transaction's ExtJson, so
 * later reservations in the same transaction extend the same booking. After a successful
 * transaction, a view model event confirms that booking, or, for an annulation transaction,
 * cancels the booking of the original transaction. Removing an article that carries a ticket
 * reservation asks the user and cancels that single ticket.
 */
using Zalrotor.Core.Definitions;
using Zalrotor.Core.Extensions;
using Zalrotor.Core.Extensions.Ticketpark;
using Zalrotor.Core.Helpers;
using Zalrotor.Core.Services;
using Zalrotor.Core.Transactions;
using Zalrotor.Pos.Commands;
using Zalrotor.Pos.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zalrotor.Pos.Extension.Ticketpark
{
    #region ConnectTicketparkCommand

    /// <summary>
    /// Subscribes to two view model events in the constructor and unsubscribes only in DisposeCore,
    /// so each instance stays attached until it is disposed.
    /// </summary>
    public class ConnectTicketparkCommand :BaseCommand
    {
        #region Variables and properties

        /// <summary>
        /// Settings and client are replaced together by LoadSettings; the client is always built
        /// from the settings loaded in the same call.
        /// </summary>
        private TicketparkExtensionSettings _settings;
        private TicketparkApiClient _client;
        private Timer _timer;
        private const int EXPIRY_MINUTES = 8;
        private const int EXTEND_EXPIRY_POLL_MINUTES = 3;
        /// <summary>
        /// Key under which the booking ID is stored in a transaction's ExtJson;
        /// CancelReservationTransaction reads the same key from the original transaction.
        /// </summary>
        private const string TICKETPARK_BOOKING = "ticketpark_booking";

        /// <summary>
        /// The current booking ID for the transaction.
        /// </summary>
        private string CurrentBooking
        {
            // Read from the current PosTransaction on every access, so it follows whichever
            // transaction the base command currently exposes.
            get
            {
                return JsonExtHelper.FromJson<string>(this.PosTransaction.ExtJson, TICKETPARK_BOOKING);
            }
            set
            {
                // A null ExtJson is replaced by an empty string before updating, so the first
                // reservation on a fresh transaction can create the JSON.
                this.PosTransaction.ExtJson = JsonExtHelper.UpdateJson(this.PosTransaction.ExtJson ?? string.Empty, TICKETPARK_BOOKING, value);
            }
        }

        #endregion
        #region Constructor, Init, Dispose

        public ConnectTicketparkCommand(MainViewModel viewModel) : base(CommandScopes.All, viewModel)
        {
            // Sales and annulations are handled after execution; article removal is routed to
            // DeleteSingleTicket.
            _viewModel.OnAfterTransactionExecuted += _viewModel_OnAfterTransactionExecuted;

            _viewModel.OnArticleRemove += _viewModel_OnArticleRemove;
            // Settings must be loaded before GetShow runs, because its default date range uses
            // ShowEventUpToDays.
            LoadSettings();
        }

        public void LoadSettings()
        {
            using (ExtensionService es = new ExtensionService(_viewModel.Principal))
            {
                // Takes the first extension whose type name contains "Ticketpark", blocking on
                // Result until the service returns.
                var extension = es.GetAll(x => x.TypeName.Contains("Ticketpark")).Result.FirstOrDefault();
                _settings = JsonConvert.DeserializeObject<TicketparkExtensionSettings>(extension.SettingsJson);
                // Each call creates a new client from the freshly deserialized settings.
                _client = new TicketparkApiClient(_settings);
            }
        }

        /// <summary>
        /// Disposes object
        /// </summary>
        public override void DisposeCore()
        {
            // Removing both handlers keeps the view model from calling into a disposed command.
            _timer?.Dispose();
            _viewModel.OnAfterTransactionExecuted -= _viewModel_OnAfterTransactionExecuted;
            _viewModel.OnArticleRemove -= _viewModel_OnArticleRemove;
            base.DisposeCore();
        }

        private void  _viewModel_OnAfterTransactionExecuted(PosTransaction transaction, TransactionResults result)
        {
            // Only successful transactions are handled; a value in AnnulationTransactionId marks a
            // cancellation rather than a sale.
            if (result == TransactionResults.Success)
            {
                if (!transaction.AnnulationTransactionId.HasValue)
                {
                    // Runs on the thread pool without being awaited; both target methods catch and
                    // log their own exceptions.
                    Task.Run(() => ConfirmReservation(transaction)); // fire and forget
                }
                else
                {
                    Task.Run(() => CancelReservationTransaction(transaction)); // fire and forget
                }
            }
        }

        private bool _viewModel_OnArticleRemove(PosTransactionArticle article)
        {
            // The result goes back to the view model: true only when the user confirmed and the
            // API reported the ticket as cancelled.
            return DeleteSingleTicket(article);
        }
        

        #endregion
        #region Methods

        /// <summary>
        /// Because this is async void, nothing awaits it, so every exception is caught and logged
        /// here. A null show means the user cancelled or the fetch failed, and no reservation is
        /// made.
        /// </summary>
        public override async void ExecuteCore(object parameter)
        {
            try
            {
                var show = await GetShow();
                if (show != null)
                {
                    await ReserveTickets(show);
                }
            }
            catch (Exception ex)
            {
                log.LogError(nameof(ConnectTicketparkCommand), ex);
            }
        }

        private async Task CancelReservationTransaction(PosTransaction transaction)
        {
            try
            {
                if (transaction.AnnulationTransactionId.HasValue)
                {
                    using (TransactionService ts = new TransactionService())
                    {
                        // Loads the original sale by the annulation ID and reads the booking from
                        // its ExtJson, where ConfirmReservation wrote it.
                        var originalTrans = ts.GetById(transaction.AnnulationTransactionId.Value).Result;
                        if (originalTrans != null)
                        {                    
                            var booking = JsonExtHelper.FromJson<string>(originalTrans.ExtJson, TICKETPARK_BOOKING);
                            // If the original transaction has no booking, there is nothing to
                            // cancel.
                            if (booking != null)
                            {
                                await _client.CancelReservation(booking);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.LogError(nameof(CancelReservationTransaction), ex);
            }
        }

        /// <summary>
        /// Confirms a ticket reservation if the transaction is a sale with tickets.
        /// </summary>
        /// <param name="transaction">
        /// The transaction to confirm.
        /// </param>
        private async Task ConfirmReservation(PosTransaction transaction)
        {
            try
            {
                // Passing transaction?.ExtJson avoids a null dereference here; the null check on
                // transaction follows.
                string booking = JsonExtHelper.FromJson<string>(transaction?.ExtJson, TICKETPARK_BOOKING);
                if (transaction != null
                    && !string.IsNullOrEmpty(booking))
                {
                    // Sums the Price of articles marked with "TPTicketResponse" by
                    // SetTicketReservation. For example, ticket articles of 25.00 and 15.00 plus a
                    // drink give an amount_paid of 40.00.
                    decimal ticketsTotal = transaction.TransactionArticles
                        .Where(a => a.ExtJson != null && a.ExtJson.Contains("TPTicketResponse")).Sum(x => x.Price);

                    TPBookingConfirmation confirmation = new TPBookingConfirmation
                    {
                        amount_paid = Convert.ToDouble(ticketsTotal),                       
                        booking = booking,
                    };

                    // On success, the booking is written to the stored transaction by Id, so later
                    // annulations can find it through CancelReservationTransaction.
                    bool success = await _client.ConfirmReservation(confirmation);
                    if (success)
                    {
                        // Store reservation succesful
                        using (TransactionService ts = new TransactionService())
                        {
                            string json = transaction.ExtJson ?? string.Empty;
                            json = JsonExtHelper.UpdateJson(json, TICKETPARK_BOOKING, booking);
                            ts.SetTransactionExtJson(transaction.Id, json);
                        }
                    }
                    else
                    {
                        // Thrown only so the catch below logs it; it does not leave this method.
                        throw new Exception($"Confirm failed for {transaction.Id }");
                    }
                }
            } 
            catch (Exception ex)
            {
                log.LogError(nameof(ConfirmReservation), ex);
            }
        }

        /// <summary>
        /// Deletes the reservation for a single ticket.
        /// </summary>
        /// <param name="article">Current article.</param>
        private bool DeleteSingleTicket(PosTransactionArticle article)
        {
            // Acts only when the transaction already has a booking and the article carries a
            // ticket reservation.
            if (article != null && !string.IsNullOrEmpty(CurrentBooking))
            {
                var ticket = article.GetTicketReservation();
                if (ticket != null)
                {
                    // determine TP item and issue delete command, ask user to confirm first
                    var result = MessageBoxViewModel.Show(Strings.CancelQuestionTitle, Strings.CancelQuestion, true);
                    if (result)
                    {
                        // The API call runs on the thread pool and is waited on synchronously,
                        // because this event handler must return a bool.
                        var task = Task.Run(async () => await _client.CancelTicket(ticket.pid));
                        task.Wait();
                        if (task.Result) // tickets cancelled
                        {
                            return true;
                        }
                    }

                }
            }

            // Reached when the article or booking is missing, the user declined, or the API
            // returned false.
            return false;
        }

        /// <summary>
        /// Fetches the events.
        /// </summary>
        public async Task<TPShow> GetShow(DateTime? startDate = null, int? showNumberOfDays = null)
        {
            try
            {
                //Fetch shows/events in range
                this._viewModel.IsBusy = true;

                // True only for the recursive calls made after the user picks a date, which pass a
                // one-day range.
                bool selectedSpecificDay = showNumberOfDays == 1 && startDate != null; // check if the user asked for a specific day to display

                DateTime from = (startDate ?? DateTime.Now.Date);
                // Without arguments, the range runs from today at midnight to today plus
                // ShowEventUpToDays; with ShowEventUpToDays = 14 it covers day D through D+14.
                DateTime to = from.AddDays(showNumberOfDays ?? _settings.ShowEventUpToDays);

                _viewModel.BusyMessage = Zalrotor.Pos.Properties.Resources.Wait;
                var shows = await _client.GetShows(from, to);
                _viewModel.BusyMessage = string.Empty;

                // A null result is treated as a connection failure; an empty list falls through to
                // the no-show question below.
                if (shows == null)
                {
                    MessageBoxViewModel.Show(Strings.ConnectionFailed);
                    return null;
                }

                // The first show with seats left; it is returned directly only when a specific day
                // was chosen and it is the only available show.
                var selectedShow = shows.FirstOrDefault(x => x.available > 0);

                if (selectedShow == null) // no shows found -> possibility to search forward
                {
                    // If the user agrees, a date is requested and GetShow recurses for that single
                    // day; declining or cancelling returns null.
                    if (MessageBoxViewModel.Show("Ticketpark", string.Format(Strings.NoEventsFoundQuestion, from, to), true))
                    {
                        var selectedDate = DateInputViewModel.GetDate(Strings.SelectDate, null, 0);
                        if (!selectedDate.HasValue) return null;
                        else return await GetShow(selectedDate, 1);
                    }
                    else return null;
                }

                if (shows.Count(x => x.available > 0) > 1 || !selectedSpecificDay) // more than one result -> user select from options and/or allow switch of date, don't just show one for today
                {
                    // Traced cases: default range with one available show gives that show plus the
                    // date tile, so the user is still prompted. A chosen day with two shows gives
                    // two tiles and no date tile.
                    var availableShows = shows.Where(x => x.available > 0).Select(x => MapShowToDisplayable(x)).ToList();
                    if (!selectedSpecificDay)
                    {
                        // Id 0 marks the choose-another-day option.
                        availableShows.Add(new GenericDisplayable() { Id = 0, Title = Strings.SelectDate }); // add user option of different day
                    }
                    
                    // With a single entry it is taken without showing the selection dialog.
                    int? selectedEventId = availableShows.FirstOrDefault()?.Id;
                    if (availableShows.Count > 1)
                    {
                        selectedEventId = SelectionTileViewModel.GetUserSelection(Strings.SelectEvent, availableShows);
                        // A null selection means the user cancelled.
                        if (!selectedEventId.HasValue) return null;
                    }
                    if (selectedEventId == 0)
                    {
                        var selectedDate = DateInputViewModel.GetDate(Strings.SelectDate, null, 0);
                        if (!selectedDate.HasValue) return null;
                        return await GetShow(selectedDate, 1);
                    }

                    // Maps the chosen tile back to its show through temp_id, which
                    // MapShowToDisplayable used as the tile Id.
                    selectedShow = shows.FirstOrDefault(x => x.temp_id == selectedEventId);
                }

                return selectedShow;

            }
            catch (Exception ex)
            {
                log.LogError(nameof(GetShow), ex);
                return null;
            }
            finally
            {
                // Runs on every exit path, including early returns and the recursive calls.
                this._viewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Maps a TPShow to display format (including localization). 
        /// </summary>
        /// <param name="show">
        /// TPShow object to map.
        /// </param>
        /// <returns>
        /// Mapped object for display.
        /// </returns>
        private GenericDisplayable MapShowToDisplayable(TPShow show)
        {
            // Day name in the current culture; the title shows the localized "today" text instead
            // when the show starts on the current date.
            var day = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(show.start.Date.DayOfWeek); // localized day of week
            return new GenericDisplayable
            {
                Id = show.temp_id.GetValueOrDefault(),
                Title = show.name + " " + show.start.Date.ToShortDateString() + Environment.NewLine + ((show.start.Date == DateTime.Now.Date) ? Strings.Today : day) + Environment.NewLine + $"{Strings.Available} {show.available}/{show.capacity}",
            };
        }

        /// <summary>
        /// Reserves tickets, presents to user and adds to transaction.
        /// </summary>
        /// <param name="show">The show to reserve tickets for.</param>
        public async Task ReserveTickets(TPShow show)
        {
            try
            {
                this._viewModel.IsBusy = true;

                if (show != null)
                {
                    _viewModel.BusyMessage = Zalrotor.Pos.Properties.Resources.Wait;
                    // Items are fetched by the show's pid; a null result is reported as a
                    // connection failure.
                    var availableTickets = await _client.GetShowItems(show.ticketpark_data.pid);
                    _viewModel.BusyMessage = string.Empty;

                    if (availableTickets == null)
                    {
                        MessageBoxViewModel.Show(Strings.ConnectionFailed);
                        return;
                    }

                    using (ArticleService articleService = new ArticleService(_viewModel.Principal))
                    {
                        // Ticket positions with available tickets (max number of bookable tickets)
                        List<MultiselectItem> multiselectItems = new List<MultiselectItem>();
                        foreach (var availableTicket in availableTickets)
                        {
                            // The article number is the prefix plus product_id; a product without
                            // a matching article is reported and skipped.
                            var article = articleService.GetByArticleNumber(TicketparkExtensionSettings.TICKETPARK_ARTICLE_PREFIX + availableTicket.product_id);

                            if (article.Result == null) //Hotfix: If a ticket with a price is inserted at the end, it does not exist in the merchandise group and therefore must be checked.
                            {
                                MessageBoxViewModel.Show(String.Format(Strings.ProductNotFound, availableTicket.product_id));
                                continue;
                            }

                            // MaxQuantity caps each line at that item's available count, while
                            // show.available is passed as the overall limit to the dialog.
                            multiselectItems.Add(new MultiselectItem(article.Result)
                            {
                                Id = article.Result.Id,
                                Title = article.Result.Title ?? "",
                                MaxQuantity = availableTicket.available,
                                Description = $"CHF {article.Result.Price:0.00} " + $"({availableTicket.available}/{show.capacity})",
                            });
                        }

                        // Get requested tickets from user
                        var requestedTickets = MultiselectListViewModel.GetUserSelection($"Tickets {show.name}", multiselectItems, show.available);
                        // Nothing is reserved when the dialog is cancelled (null) or every
                        // quantity is zero.
                        if (requestedTickets != null && requestedTickets.Any(x => x.SelectedQuantity != 0))
                        {
                            // Perform the reservation
                            TPBookingRequest reservationRequest = new TPBookingRequest();
                            // The existing booking ID, if any, is sent so new tickets join the
                            // booking already held by this transaction.
                            reservationRequest.booking = CurrentBooking;

                            foreach (var requestedTicket in requestedTickets.Where(x => x.SelectedQuantity > 0))
                            {
                                // The Displayable is the article passed to the MultiselectItem
                                // constructor above.
                                var article = (Core.Entities.Article)requestedTicket.Displayable;
                                
                                // Add price infos from json
                                var ticketparkData = JsonExtHelper.FromJson<TPPrice>(article.ExtJson, "ticketpark_data");

                                reservationRequest.tickets.Add(new TPTicket
                                {
                                    sector = ticketparkData.sector,
                                    price = ticketparkData.price,
                                    quantity = requestedTicket.SelectedQuantity,
                                    show = show.ticketpark_data.pid
                                });
                            }

                            // Get reservation from ticketpark api
                            _viewModel.DisplayMessage(Strings.GenerateTickets);
                            // A null response is reported as a connection failure and ends the
                            // method.
                            var reservationResponse = await _client.Reserve(reservationRequest);

                            // Store tickets in transaction and check it's complete
                            if (reservationResponse != null)
                            {
                                // Get Id for this reservation
                                CurrentBooking = reservationResponse.booking;

                                // Check if all tickets were reserved
                                if (reservationResponse.tickets.Count() != requestedTickets.Sum(x => x.SelectedQuantity))
                                {
                                    // This is only a warning; whichever tickets were returned are
                                    // still added to the transaction.
                                    MessageBoxViewModel.Show(Strings.WarningReservationIncomplete);
                                }

                                // Store
                                foreach (var ticket in reservationResponse.tickets)
                                {
                                    // The article is found by its ExtJson containing both the
                                    // ticket's sector and price text; the first match is used.
                                    Core.Entities.Article article = articleService.GetAll(x => x.ExtJson.Contains(ticket.sector) && x.ExtJson.Contains(ticket.price)).Result.FirstOrDefault();
                                    if (article == null) //null check
                                    {
                                        MessageBoxViewModel.Show(String.Format(Strings.ProductNotFound, ticket.pid));
                                    }
                                    else
                                    {
                                        // One transaction article is created per returned ticket,
                                        // at the article's own price.
                                        var posArticle = PosTransaction.AddArticle(article, article.Price);
                                        // Stores the ticket response, which DeleteSingleTicket
                                        // reads back and ConfirmReservation detects by its key.
                                        posArticle.SetTicketReservation(ticket);

                                        // add ticket info to transaction position
                                        DateTime startTime = show.start.ToLocalTime();
                                        DateTime endTime = show.end.ToLocalTime();

                                        // A show from 19:30 to 22:00 on one day gives "dd.MM.yy
                                        // 19:30-22:00". If it ends after midnight, the end also
                                        // gets its date: "dd.MM.yy 19:30-dd.MM.yy 01:00".
                                        string time = startTime.ToString("dd.MM.yy HH:mm") ?? "";
                                        string format = "HH:mm"; // same day so only show time for end time

                                        if(endTime.Date != startTime.Date) // different day, need to show also the date for end time
                                        {
                                            format = "dd.MM.yy HH:mm";
                                        }
                                        time += "-"+ endTime.ToString(format);

                                        posArticle.SetTitle(posArticle.Title + " - " + show.name + " " + time);                                        
                                        // Each ticket article is flagged as returned, and its
                                        // quantity is made read-only.
                                        posArticle.IsReturned = true;
                                        posArticle.UnitQuantityMode = UnitQuantityModes.ReadOnly;
                                    }
                                }
                            }
                            else
                            {
                                // Returning here skips the reset of the display message below.
                                MessageBoxViewModel.Show(Strings.ConnectionFailed);
                                return;
                            }

                            _viewModel.DisplayMessage(null);
                        }                        
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller's await completes normally.
                log.LogError(nameof(ReserveTickets), ex);
            }
            finally
            {
                this._viewModel.IsBusy = false;
            }
        }
           
        #endregion
    }

    #endregion
}
