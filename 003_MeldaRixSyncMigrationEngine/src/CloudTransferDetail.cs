using Onboard.Utils.DSImplementations;
using MeldaRix.Sync.MigrationEngine.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// A singleton instance which stores the state of the transfer
    /// </summary>
    [Serializable]
    public class CloudTransferDetail : INotifyPropertyChanged
    {
        private long _totalAccounts;
        private long _totalGroups;
        private long _totalClients;
        private static CloudTransferDetail _currentInstance;
        private DateTime _startTime;         // To track from start of current lap
        private DateTime _stopTime;         // To end the current lap, reset to null when starting new lap
        private TimeSpan _timeElapsedTillPreviousLap = TimeSpan.Zero;       // Time passed since start of service before current lap, to add to get total elapsed time
        private TimeSpan _timeElapsedTillCurrentLap = TimeSpan.Zero;        // Time passed since start of current lap

        private TimeSpan _allowedTimeRemainingForThisLap = TimeSpan.Zero;       // lap time
        /// <summary>
        /// All tracking sets compare IDs ignoring case, so IDs that differ only in letter case
        /// count as one entry.
        /// </summary>
        private ConcurrentHashSet<string> _failedAccounts = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentHashSet<string> _failedGroups = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentHashSet<string> _failedClients = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentHashSet<string> _migratedAccounts = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentHashSet<string> _migratedGroups = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentHashSet<string> _migratedClients = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentHashSet<string> _unavailableAccounts = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentHashSet<string> _unavailableGroups = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentHashSet<string> _unavailableClients = new ConcurrentHashSet<string>(StringComparer.CurrentCultureIgnoreCase);

        private HashSet<string> _excludedUsers = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private HashSet<string> _excludedGroups = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private HashSet<string> _excludedClients = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private string _logFileNameKey = string.Empty;
        /// <summary>
        /// Initialize the properties.
        /// </summary>
        private CloudTransferDetail()
        {
            // DateTime.MinValue is the "not running" marker that GetElapsedTime and StartTransfer
            // test against.
            _startTime = DateTime.MinValue;
        }

        /// <summary>
        /// Gets an empty instance of the structure.
        /// </summary>
        /// <returns></returns>
        public static CloudTransferDetail GetEmptyInstance()
        {
            // Returns a fresh instance that is not registered as the current one.
            return new CloudTransferDetail();
        }
        /// <summary>Gets the instance.</summary>
        /// <returns>Returns the current instance.</returns>
        public static CloudTransferDetail GetInstance()
        {
            // Created on first use. ResetInstance and InitializeFromExistingDetails replace it
            // afterwards.
            if (_currentInstance == null)
            {
                _currentInstance = new CloudTransferDetail();
            }
            return _currentInstance;
        }

        /// <summary>
        /// Helps in inheriting certain properties after creating a new instance.
        /// Appending an already existing instance with a new instance using this method
        /// given the existing instance might have failed after some time, thereby 
        /// we might want to retry failed jobs.
        /// </summary>
        /// <param name="existingDetails">The existing details.</param>
        public static void InitializeFromExistingDetails(CloudTransferDetail existingDetails)
        {
            // A restored instance gets no lap allowance until StartTransfer sets a new one.
            existingDetails._allowedTimeRemainingForThisLap = TimeSpan.Zero;
            // The total cached by the last Elapsed read becomes the banked time, so a resumed run
            // keeps counting from where the earlier one left off.
            existingDetails._timeElapsedTillPreviousLap = existingDetails._timeElapsedTillCurrentLap;
            existingDetails._timeElapsedTillCurrentLap = TimeSpan.Zero;
            existingDetails._startTime = DateTime.MinValue;
            _currentInstance = existingDetails;
        }

        public void StartTransfer(TimeSpan allowedTimeForThisLap)
        {
            // The banked time from earlier laps is left alone, so a resumed run adds to it instead
            // of starting from zero.
            _startTime = DateTime.Now;
            // Clearing the stop time makes GetElapsedTime measure the new lap up to now rather
            // than to an old stop time.
            _stopTime = DateTime.MinValue;
            // Not stopping elapsed, can be resumed
            // lap transfer time
            _allowedTimeRemainingForThisLap = allowedTimeForThisLap;
        }

        public void StartTransfer()
        {
            // TimeSpan.MaxValue stands for a lap with no time limit.
            StartTransfer(TimeSpan.MaxValue);
        }

        public void StopTransfer()
        {
            // After this, Elapsed stays fixed at the lap length plus banked time until the next
            // StartTransfer or PauseTransfer.
            _stopTime = DateTime.Now;
        }

        /// <summary>Gets the start time.</summary>
        /// <value>The start time.</value>
        public DateTime StartTime
        {
            get { return _startTime; }
            private set { _startTime = value; }
        }

        /// <summary>Gets the stop time.</summary>
        /// <value>The stop time.</value>
        public DateTime StopTime
        {
            get { return _stopTime; }
            private set { _stopTime = value; }
        }

        // Reset to initial state without resetting transferred files stats
        public void PauseTransfer()
        {
            // Elapsed must be read before StartTime is cleared. Once it is cleared, GetElapsedTime
            // returns only the banked time and the current lap would be lost.
            _timeElapsedTillPreviousLap = Elapsed; // don't reset, preserve
            // Clearing the start time freezes Elapsed at the banked total until the next
            // StartTransfer.
            StartTime = DateTime.MinValue;
        }

        /// <summary>Gets the time till now.</summary>
        /// <value>The transfer elapsed.</value>
        public TimeSpan Elapsed
        {
            get
            {
                // Reading Elapsed also caches the running total, including earlier laps, in this
                // field. InitializeFromExistingDetails banks that cached value, so it is only as
                // current as the last read.
                _timeElapsedTillCurrentLap = GetElapsedTime();
                return _timeElapsedTillCurrentLap;
            }
        }

        // Compute elapsed time including previous laps
        /// <summary>Gets the elapsed time.</summary>
        /// <returns>Returns the elapsed time.</returns>
        private TimeSpan GetElapsedTime()
        {
            // A cleared start time means no lap is running, either never started or paused, so
            // only the time banked from earlier laps counts.
            if (_startTime == DateTime.MinValue)
                return _timeElapsedTillPreviousLap;

            // A stopped lap counts up to its stop time, a running one up to now, and the banked
            // time is added on top. For example, 10 minutes banked and a lap started 5 minutes ago
            // gives 15 minutes.
            return (StopTime != DateTime.MinValue ? StopTime - StartTime : DateTime.Now - StartTime) + _timeElapsedTillPreviousLap;
        }

        /// <summary>
        /// The total number of accounts in the transfer set.
        /// </summary>
        public long TotalAccounts
        {
            // Interlocked.Read gives an untorn 64-bit read even on 32-bit processes.
            get { return Interlocked.Read(ref _totalAccounts); }
        }

        /// <summary>
        /// Increments the total number of accounts in the transfer set.
        /// </summary>
        public void IncrementTotalAccounts()
        {
            // Interlocked keeps increments from parallel workers from being lost. The change event
            // is raised on whichever thread did the increment.
            Interlocked.Increment(ref _totalAccounts);
            OnPropertyChanged("TotalAccounts");
        }

        /// <summary>
        /// The total number of groups in the transfer set.
        /// </summary>
        public long TotalGroups
        {
            get { return Interlocked.Read(ref _totalGroups); }
        }

        /// <summary>
        /// Increments the total number of groups in the transfer set.
        /// </summary>
        public void IncrementTotalGroups()
        {
            Interlocked.Increment(ref _totalGroups);
            OnPropertyChanged("TotalGroups");
        }

        /// <summary>
        /// The total number of clients in the transfer set.
        /// </summary>
        public long TotalClients
        {
            get { return Interlocked.Read(ref _totalClients); }
        }

        /// <summary>
        /// Increments the total number of clients in the transfer set.
        /// </summary>
        public void IncrementTotalClients()
        {
            Interlocked.Increment(ref _totalClients);
            OnPropertyChanged("TotalClients");
        }

        /// <summary>
        /// A hash set containing IDs of accounts that have already been migrated.
        /// </summary>
        public ConcurrentHashSet<string> MigratedAccounts
        {
            get { return _migratedAccounts; }
            set
            {
                _migratedAccounts = value;
                // The event names the list projection, so listeners bound to MigratedAccountSet
                // re-read it when the whole set is replaced.
                OnPropertyChanged("MigratedAccountSet");
            }
        }

        /// <summary>
        /// A list containing IDs of accounts that have already been migrated.
        /// </summary>
        public IList<string> MigratedAccountSet
        {
            // Each read builds a new list snapshot. Later additions to the set do not show up in a
            // list already returned.
            get { return _migratedAccounts.ToList(); }
        }

        /// <summary>
        /// A hash set containing IDs of groups that have already been migrated.
        /// </summary>
        public ConcurrentHashSet<string> MigratedGroups
        {
            get { return _migratedGroups; }
            set
            {
                _migratedGroups = value;
                OnPropertyChanged("MigratedGroupsSet");
            }
        }

        /// <summary>
        /// A list containing IDs of groups that have already been migrated.
        /// </summary>
        public IList<string> MigratedGroupsSet
        {
            get { return _migratedGroups.ToList(); }
        }

        /// <summary>
        /// A hash set containing IDs of clients that have already been migrated.
        /// </summary>
        public ConcurrentHashSet<string> MigratedClients
        {
            get { return _migratedClients; }
            set
            {
                _migratedClients = value;
                OnPropertyChanged("MigratedClientSet");
            }
        }

        /// <summary>
        /// A list containing IDs of clients that have already been migrated.
        /// </summary>
        public IList<string> MigratedClientSet
        {
            get { return _migratedClients.ToList(); }
        }

        /// <summary>
        /// A hash set tracking failed accounts.
        /// </summary>
        public ConcurrentHashSet<string> FailedAccounts
        {
            get { return _failedAccounts; }
            set
            {
                _failedAccounts = value;
            }
        }

        /// <summary>
        /// A hash set tracking failed groups.
        /// </summary>
        public ConcurrentHashSet<string> FailedGroups
        {
            get { return _failedGroups; }
            set
            {
                _failedGroups = value;
            }
        }

        /// <summary>
        /// A hash set tracking failed clients.
        /// </summary>
        public ConcurrentHashSet<string> FailedClients
        {
            get { return _failedClients; }
            set
            {
                _failedClients = value;
            }
        }

        /// <summary>
        /// A hash set tracking unavailable accounts.
        /// </summary>
        public ConcurrentHashSet<string> UnavailableAccounts
        {
            get { return _unavailableAccounts; }
            set
            {
                _unavailableAccounts = value;
                OnPropertyChanged("UnavailableAccounts");
            }
        }

        /// <summary>
        /// A hash set tracking unavailable groups.
        /// </summary>
        public ConcurrentHashSet<string> UnavailableGroups
        {
            get { return _unavailableGroups; }
            set
            {
                _unavailableGroups = value;
            }
        }

        /// <summary>
        /// A hash set tracking unavailable clients.
        /// </summary>
        public ConcurrentHashSet<string> UnavailableClients
        {
            get { return _unavailableClients; }
            set
            {
                _unavailableClients = value;
            }
        }
        /// <summary>
        /// A list of users that have been excluded from the migration.
        /// </summary>
		public HashSet<string> ExcludedUsers
        {
            get { return _excludedUsers; }
            set
            {
                _excludedUsers = value;
                OnPropertyChanged("ExcludedUsers");
            }
        }

        /// <summary>
        /// A list of groups that have been excluded from the migration.
        /// </summary>
		public HashSet<string> ExcludedGroups
        {
            get { return _excludedGroups; }
            set
            {
                _excludedGroups = value;
                OnPropertyChanged("ExcludedGroups");
            }
        }

        /// <summary>
        /// A list of clients that have been excluded from the migration.
        /// </summary>
		public HashSet<string> ExcludedClients
        {
            get { return _excludedClients; }
            set
            {
                _excludedClients = value;
                OnPropertyChanged("ExcludedClients");
            }
        }


        /// <summary>
        /// A key that keeps the log file's unique name in the instance.
        /// </summary>
        public string LogFileNameKey
        {
            get
            {
                if (string.IsNullOrEmpty(_logFileNameKey))
                {
                    // The name is fixed on first read and kept for the life of the instance, and
                    // it is serialized with it. Only a new instance, for example after
                    // ResetInstance, gets a new name.
                    _logFileNameKey = DateTimeOffset.Now.ToFileNameDateTimeString();
                }
                return _logFileNameKey;
            }
        }

        /// <summary>Resets the state of the transfer.</summary>
        public static void ResetInstance()
        {
            _currentInstance = new CloudTransferDetail();
        }

        /// <summary>
        /// Subscribers are kept out of serialization. A deserialized instance starts with no
        /// handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Called when [property changed].</summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when nobody is subscribed, including right
            // after deserialization.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
