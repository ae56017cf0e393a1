using MeldaRix.Sync.MigrationEngine.Extensions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine
{
    public class KillSwitchEventArgs : EventArgs
    {
        public KillSwitchEventArgs(string message, int waitTime)
        {
            Message = message;
            WaitTime = waitTime;
        }

        public string Message { get; }

        /// <summary>
        /// Seconds to wait before the transfer resumes.
        /// </summary>
        public int WaitTime { get; }
    }

    /// <summary>
    /// The kill switch: when the service answers 429 (too many requests), transfers pause for the wait the event
    /// gives and then resume. Cancelling CancellationToken ends the wait without resuming.
    /// </summary>
    public static class Governor
    {
        private static int _raised;

        public static event EventHandler<KillSwitchEventArgs> RaiseKillSwitchEvent;
        public static event EventHandler<KillSwitchEventArgs> RaiseResumeKillSwitchEvent;

        public static bool KillSwitchRaised => _raised == 1;

        public static CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Raising it again while it is raised does nothing.
        /// </summary>
        public static void RaiseKillSwitch(KillSwitchEventArgs args)
        {
            if (Interlocked.Exchange(ref _raised, 1) == 1)
            {
                return;
            }
            Logger.WriteAppLog("[Governor] kill switch raised for {0} s: {1}", args.WaitTime, args.Message);
            RaiseKillSwitchEvent?.Invoke(null, args);
            ResumeAfterWait(args);
        }

        private static async void ResumeAfterWait(KillSwitchEventArgs args)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(args.WaitTime), CancellationToken);
            }
            catch (OperationCanceledException)
            {
                _raised = 0;
                return;
            }
            _raised = 0;
            Logger.WriteAppLog("[Governor] kill switch released").Forget();
            RaiseResumeKillSwitchEvent?.Invoke(null, args);
        }
    }
}
