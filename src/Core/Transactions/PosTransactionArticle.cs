/*
 * A transaction line as stored in the data file.
 */
using Newtonsoft.Json;
using Zalrotor.Core.Definitions;

namespace Zalrotor.Core.Transactions
{
    public class PosTransactionArticle
    {
        /// <summary>
        /// JsonProperty lets Json.NET use the private setter, so the title is restored when the
        /// file is read back.
        /// </summary>
        [JsonProperty]
        public string Title { get; private set; }
        public decimal Price { get; set; }
        public string ExtJson { get; set; }
        public bool IsReturned { get; set; }
        public UnitQuantityModes UnitQuantityMode { get; set; }

        public void SetTitle(string title)
        {
            Title = title;
        }
    }
}
