namespace Zalrotor.Pos.Extension.Ticketpark
{
    using Zalrotor.Core.Extensions.Ticketpark;
    using Zalrotor.Core.Helpers;
    using Zalrotor.Core.Transactions;

    

    #region Extension methods: TicketparkReservationHelper

    /// <summary>
    /// Extension methods for storing ticketpark reservations in transactions.
    /// </summary>
    public static class TicketparkReservationHelper
    {
        /// <summary>
        /// Sets information for a ticket reservation.
        /// </summary>
        /// <param name="article">
        /// The article to set the reservation on.
        /// </param>
        /// <param name="reservation">
        /// The reservation info.
        /// </param>
        public static void SetTicketReservation(this PosTransactionArticle article, TPTicketResponse reservation)
        {
            // UpdateJson receives an empty string, never null.
            if (article.ExtJson == null)
                article.ExtJson = "";
            // The "TPTicketResponse" key also marks the article as a ticket. ConfirmReservation
            // sums prices by it and DeleteSingleTicket reads it back.
            article.ExtJson = JsonExtHelper.UpdateJson(article.ExtJson, "TPTicketResponse", reservation);
        }

        /// <summary>
        /// Gets information about a ticket reservation, if present.
        /// </summary>
        /// <param name="article">
        /// The article to get information from.
        /// </param>
        /// <returns>
        /// A valid ticket response if any, otherwise <c>null</c>.
        /// </returns>
        public static TPTicketResponse GetTicketReservation(this PosTransactionArticle article)
        {
            // Returns null when ExtJson is null.
            return article.ExtJson?.FromJson<TPTicketResponse>("TPTicketResponse");
        }
    }
    #endregion
}
