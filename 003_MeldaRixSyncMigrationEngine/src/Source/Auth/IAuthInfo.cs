namespace MeldaRix.Sync.MigrationEngine.Source.Auth
{
    /// <summary>
    /// The credentials a file source signs in with.
    /// </summary>
    public interface IAuthInfo
    {
    }
}
