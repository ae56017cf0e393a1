using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// Creates a pause token in conjunction with a PauseToken structure.
    /// </summary>
    public class PauseTokenSource
    {
        /// <summary>
        /// Hey Programmer: 'PauseTokenSource.IsPaused' is definitely Threadsafe.
        /// 
        /// 'PauseTokenSource.IsPaused' may be read and written to simultaneously on any number of threads.
        /// 
        /// Since a bool is atomic in .NET, we are guaranteed to always read a valid value for IsPaused.
        /// Even if a write is simultaneously taking place.
        /// 
        /// And since the next read will bring the new value of IsPaused, we're also guaranteed eventual consistency: either a pause or
        /// unpause will be observed by the class on the next read.
        /// </summary>
        public bool IsPaused {
            get {
                return _pausedTaskCompletionSrc != null;
            }
            set {
                if (value == true) {
                    // Installs a source only when none exists, so pausing twice keeps the task
                    // waiters already hold.
                    Interlocked.CompareExchange(ref _pausedTaskCompletionSrc, new TaskCompletionSource<bool>(), null);
                } else {
                    TaskCompletionSource<bool> src;
                    // Swap the current source for null, retrying if another thread replaced it
                    // between the read and the exchange.
                    do {
                        src = _pausedTaskCompletionSrc;
                        if (src == null) break;
                    } while (Interlocked.CompareExchange(ref _pausedTaskCompletionSrc, null, src) != src);

                    // Only the thread whose exchange succeeded holds src, so each source completes
                    // once, releasing every waiter.
                    src?.SetResult(true);
                }
            }
        }

        /// <summary>
        /// Return a completed task if we are not paused, or an incomplete task if we are. When execution is unpaused
        /// this task will complete and allow execution to resume where it left off.
        /// </summary>
        internal Task WaitWhilePausedAsync() => _pausedTaskCompletionSrc?.Task ?? CompletedTask;
        /// <summary>
        /// Shared by every unpaused call, so no task is allocated.
        /// </summary>
        internal static readonly Task CompletedTask = Task.FromResult(true);

        public PauseToken PauseToken => new PauseToken(this);

        private TaskCompletionSource<bool> _pausedTaskCompletionSrc;
    }
}
