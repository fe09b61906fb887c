namespace Zalrotor.Core.Entities
{
    /// <summary>
    /// An installed extension and its settings, as JSON of its settings class.
    /// </summary>
    public class Extension
    {
        public string TypeName { get; set; }
        public string SettingsJson { get; set; }
    }
}
