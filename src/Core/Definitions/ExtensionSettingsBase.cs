namespace Zalrotor.Core.Definitions
{
    /// <summary>
    /// Base of the settings an extension keeps as JSON in its Extension entity.
    /// </summary>
    public abstract class ExtensionSettingsBase
    {
    }
}
