namespace Zalrotor.Core.Entities
{
    public class Article
    {
        public int Id { get; set; }
        public string ArticleNumber { get; set; }
        public string Title { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Empty rather than null when absent, so that lookups can search it as it is.
        /// </summary>
        public string ExtJson { get; set; } = string.Empty;
    }
}
