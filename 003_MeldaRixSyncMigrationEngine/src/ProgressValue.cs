using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// The progress of one item of a transfer (a file, a folder or an account), reported to the UI as it changes.
    /// </summary>
    public class ProgressValue : INotifyPropertyChanged
    {
        public enum State
        {
            Initializing,
            Processing,
            InProgress,
            Complete,
            Failed,
            Cancelled,
            AlreadyPresent
        }

        private long _progress;
        private State _fileState;

        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string Name { get; set; }
        public string EmailId { get; set; }
        public long Maximum { get; set; }

        public long Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting it to Complete raises Completed.
        /// </summary>
        public State FileState
        {
            get { return _fileState; }
            set
            {
                _fileState = value;
                OnPropertyChanged();
                if (value == State.Complete)
                {
                    Completed?.Invoke();
                }
            }
        }

        public event Action Completed;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
