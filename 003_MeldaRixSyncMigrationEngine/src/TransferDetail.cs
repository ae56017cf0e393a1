using Onboard.Utils.DSImplementations;
using MeldaRix.Sync.MigrationEngine.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// A singleton instance which stores the state of an on-premises transfer: what the analysis found and what the
    /// upload has done. The engine's parallel steps update it, so counters are interlocked and sets concurrent.
    /// </summary>
    [Serializable]
    public class TransferDetail : INotifyPropertyChanged
    {
        private static TransferDetail _currentInstance;

        private long _totalFiles;
        private long _totalFolders;
        private long _totalFileSize;
        private long _totalFilesUploaded;
        private long _totalFileUploadsFailed;
        private long _totalFoldersUploaded;
        private long _totalFileSizeUploaded;
        private long _uploadedFilesSize;
        private ConcurrentHashSet<string> _filesNotAccessible = new ConcurrentHashSet<string>(StringComparer.OrdinalIgnoreCase);
        private ConcurrentHashSet<string> _foldersNotAccessible = new ConcurrentHashSet<string>(StringComparer.OrdinalIgnoreCase);
        private ConcurrentHashSet<string> _fileTypes = new ConcurrentHashSet<string>(StringComparer.OrdinalIgnoreCase);
        private HashSet<string> _fileTypesToIgnoreForTransfer = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private DateTime _startTime;         // To track from start of current lap
        private DateTime _stopTime;         // To end the current lap, reset to MinValue when starting new lap
        private TimeSpan _timeElapsedTillPreviousLap = TimeSpan.Zero;
        private TimeSpan _timeElapsedTillCurrentLap = TimeSpan.Zero;
        private TimeSpan _allowedTimeRemainingForThisLap = TimeSpan.Zero;
        private string _logFileNameKey = string.Empty;

        private TransferDetail()
        {
            // DateTime.MinValue is the "not running" marker, as in CloudTransferDetail.
            _startTime = DateTime.MinValue;
        }

        /// <summary>
        /// A fresh instance that is not registered as the current one.
        /// </summary>
        public static TransferDetail GetEmptyInstance()
        {
            return new TransferDetail();
        }

        public static TransferDetail GetInstance()
        {
            if (_currentInstance == null)
            {
                _currentInstance = new TransferDetail();
            }
            return _currentInstance;
        }

        public static void ResetInstance()
        {
            _currentInstance = new TransferDetail();
        }

        /// <summary>
        /// Makes a saved instance the current one; its elapsed time is kept as banked time.
        /// </summary>
        public static void InitializeFromExistingDetails(TransferDetail existingDetails)
        {
            existingDetails._allowedTimeRemainingForThisLap = TimeSpan.Zero;
            existingDetails._timeElapsedTillPreviousLap = existingDetails._timeElapsedTillCurrentLap;
            existingDetails._timeElapsedTillCurrentLap = TimeSpan.Zero;
            existingDetails._startTime = DateTime.MinValue;
            _currentInstance = existingDetails;
        }

        /// <summary>
        /// Clears every count, set and lap, so a restarted run does not add to the old results. The file types chosen
        /// to be ignored and the log key stay.
        /// </summary>
        public void Reset()
        {
            _totalFiles = _totalFolders = _totalFileSize = 0;
            _totalFilesUploaded = _totalFileUploadsFailed = _totalFoldersUploaded = _totalFileSizeUploaded = _uploadedFilesSize = 0;
            _filesNotAccessible = new ConcurrentHashSet<string>(StringComparer.OrdinalIgnoreCase);
            _foldersNotAccessible = new ConcurrentHashSet<string>(StringComparer.OrdinalIgnoreCase);
            _fileTypes = new ConcurrentHashSet<string>(StringComparer.OrdinalIgnoreCase);
            _startTime = _stopTime = DateTime.MinValue;
            _timeElapsedTillPreviousLap = _timeElapsedTillCurrentLap = TimeSpan.Zero;
            OnPropertyChanged(string.Empty);
        }

        public void StartTransfer(TimeSpan allowedTimeForThisLap)
        {
            _startTime = DateTime.Now;
            _stopTime = DateTime.MinValue;
            _allowedTimeRemainingForThisLap = allowedTimeForThisLap;
        }

        public void StartTransfer()
        {
            StartTransfer(TimeSpan.MaxValue);
        }

        public void StopTransfer()
        {
            _stopTime = DateTime.Now;
        }

        /// <summary>
        /// Banks the elapsed time and stops the lap, keeping the transferred-file counts.
        /// </summary>
        public void PauseTransfer()
        {
            _timeElapsedTillPreviousLap = Elapsed;
            _startTime = DateTime.MinValue;
        }

        public TimeSpan Elapsed
        {
            get
            {
                _timeElapsedTillCurrentLap = _startTime == DateTime.MinValue
                    ? _timeElapsedTillPreviousLap
                    : (_stopTime != DateTime.MinValue ? _stopTime - _startTime : DateTime.Now - _startTime) + _timeElapsedTillPreviousLap;
                return _timeElapsedTillCurrentLap;
            }
        }

        /// <summary>
        /// The time left at the rate so far, or "--" before anything was uploaded.
        /// </summary>
        public string TimeRemaining
        {
            get
            {
                long uploaded = TotalFileSizeUploaded;
                double seconds = Elapsed.TotalSeconds;
                if (uploaded <= 0 || seconds <= 0)
                {
                    return "--";
                }
                double remainingSeconds = Math.Max(0, TotalFileSize - uploaded) * seconds / uploaded;
                return TimeSpan.FromSeconds(Math.Min(remainingSeconds, TimeSpan.MaxValue.TotalSeconds - 1)).ToTimeSpanString();
            }
        }

        public long TotalFiles => Interlocked.Read(ref _totalFiles);
        public long TotalFolders => Interlocked.Read(ref _totalFolders);
        public long TotalFileSize => Interlocked.Read(ref _totalFileSize);
        public long TotalFilesUploaded => Interlocked.Read(ref _totalFilesUploaded);
        public long TotalFileUploadsFailed => Interlocked.Read(ref _totalFileUploadsFailed);
        public long TotalFileSizeUploaded => Interlocked.Read(ref _totalFileSizeUploaded);

        public void IncrementTotalFiles() => Add(ref _totalFiles, 1, nameof(TotalFiles));
        public void IncreaseTotalFileSize(long size) => Add(ref _totalFileSize, size, nameof(TotalFileSize));
        public void IncreaseTotalFolders(int count) => Add(ref _totalFolders, count, nameof(TotalFolders));
        public void IncrementTotalFilesUploaded() => Add(ref _totalFilesUploaded, 1, nameof(TotalFilesUploaded));
        public void IncrementTotalFileUploadsFailed() => Add(ref _totalFileUploadsFailed, 1, nameof(TotalFileUploadsFailed));
        public void IncrementTotalFoldersUploaded() => Add(ref _totalFoldersUploaded, 1, null);
        public void IncreaseTotalFileSizeUploaded(long delta) => Add(ref _totalFileSizeUploaded, delta, nameof(TotalFileSizeUploaded));
        public void IncreaseUploadedFilesSize(long size) => Add(ref _uploadedFilesSize, size, null);

        /// <summary>
        /// Source files that could not be read.
        /// </summary>
        public ConcurrentHashSet<string> FilesNotAccessible => _filesNotAccessible;

        public ConcurrentHashSet<string> FoldersNotAccessible => _foldersNotAccessible;

        /// <summary>
        /// The extensions (with the dot) of the files the analysis found.
        /// </summary>
        public ConcurrentHashSet<string> FileTypes => _fileTypes;

        /// <summary>
        /// Extensions (with the dot) that the user chose to leave out of the transfer.
        /// </summary>
        public HashSet<string> FileTypesToIgnoreForTransfer => _fileTypesToIgnoreForTransfer;

        public void AddFileType(string extension)
        {
            if (_fileTypes.Add(extension))
            {
                OnPropertyChanged(nameof(FileTypes));
            }
        }

        public string GetIgnoredTypesCommaSeparatedList()
        {
            return string.Join(", ", _fileTypesToIgnoreForTransfer);
        }

        /// <summary>
        /// A key that keeps the log files' unique name in the instance, fixed on first read.
        /// </summary>
        public string LogFileNameKey
        {
            get
            {
                if (string.IsNullOrEmpty(_logFileNameKey))
                {
                    _logFileNameKey = DateTimeOffset.Now.ToFileNameDateTimeString();
                }
                return _logFileNameKey;
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Add(ref long counter, long delta, string propertyName)
        {
            Interlocked.Add(ref counter, delta);
            if (propertyName != null)
            {
                OnPropertyChanged(propertyName);
            }
        }
    }
}
