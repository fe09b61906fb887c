namespace Zalrotor.Core.Definitions
{
    /// <summary>
    /// Whether the quantity of a transaction line may be changed.
    /// </summary>
    public enum UnitQuantityModes
    {
        Default,
        ReadOnly
    }
}
