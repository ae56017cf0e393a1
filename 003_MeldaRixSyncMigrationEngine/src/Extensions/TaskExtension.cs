using System;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Extensions
{
    public static class TaskExtension
    {
        /// <summary>
        /// Flattening first and then following InnerException gives the first non-aggregate
        /// exception; any other inner exceptions are dropped.
        /// </summary>
        public static Exception Unwrap(this AggregateException agg)
        {
            Exception ex = agg.Flatten();
            while (ex is AggregateException)
            {
                ex = (ex as AggregateException).InnerException;
            }

            return ex;
        }

        public static Exception Unwrap(this Exception ex)
        {
            return ex is AggregateException ? (ex as AggregateException).Unwrap() : ex;
        }

        // "Forget()" simply silences any unhandled exception of the task.
        public static async void Forget(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch
            {
                // Harmless since we're "forgetting" this task
            }
        }

        /// <summary>
        /// Converts a CancellationToken to a Task that completes when the token is cancelled.
        /// </summary>
        public static Task AsTask(this CancellationToken cancellation, string taskName = null)
        {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            // The registration is never disposed, and a token that can never be cancelled gives a
            // task that never completes.
            cancellation.Register(() => { tcs.TrySetCanceled(); });
            return tcs.Task;
        }
    }
}
