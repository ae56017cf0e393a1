using System;

namespace MeldaRix.Sync.MigrationEngine.Exceptions
{
    /// <summary>
    /// Ends a retry loop at once; the loop rethrows the inner exception.
    /// </summary>
    public class RetryNotPossibleException : Exception
    {
        public RetryNotPossibleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
