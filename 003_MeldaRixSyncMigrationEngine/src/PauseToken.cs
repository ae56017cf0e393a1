/*
 * A read-only view onto a PauseTokenSource that lets workers check the paused state or wait for it
 * to end.
 */
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine
{
    public struct PauseToken
    {
        private readonly PauseTokenSource _pauseTokenSource;

        internal PauseToken(PauseTokenSource source)
        {
            _pauseTokenSource = source;
        }

        /// <summary>
        /// A default-constructed token has no source and so never reports paused.
        /// </summary>
        public bool IsPaused => _pauseTokenSource != null && _pauseTokenSource.IsPaused;

        public Task WaitWhilePausedAsync()
        {
            if (!IsPaused)
            {
                return PauseTokenSource.CompletedTask;
            }
            else
            {
                return _pauseTokenSource.WaitWhilePausedAsync();
            }
        }
    }
}
