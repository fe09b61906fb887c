using System;

namespace Zalrotor.Core.Helpers
{
    /// <summary>
    /// Writes errors, named by the class that logs them, to the standard error stream.
    /// </summary>
    public class LogManager
    {
        private readonly string _name;

        public LogManager(Type type)
        {
            _name = type.Name;
        }

        public void LogError(string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:s} ERROR {_name}: {message}");
        }

        public void LogError(string message, Exception ex)
        {
            LogError($"{message}: {ex}");
        }
    }
}
