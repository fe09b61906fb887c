namespace Zalrotor.Pos.Commands
{
    /// <summary>
    /// Where in the till a command may run.
    /// </summary>
    public enum CommandScopes
    {
        All
    }
}
