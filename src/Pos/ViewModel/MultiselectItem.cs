namespace Zalrotor.Pos.ViewModel
{
    /// <summary>
    /// A line of a multiselect list: the object it displays and the quantity chosen of it.
    /// </summary>
    public class MultiselectItem
    {
        public MultiselectItem(object displayable)
        {
            Displayable = displayable;
        }

        public object Displayable { get; }
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int MaxQuantity { get; set; }
        public int SelectedQuantity { get; set; }
    }
}
