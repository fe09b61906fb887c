namespace Zalrotor.Pos.ViewModel
{
    /// <summary>
    /// An item offered for selection, such as a tile.
    /// </summary>
    public class GenericDisplayable
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
