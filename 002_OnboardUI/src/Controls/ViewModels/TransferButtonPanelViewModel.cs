/*
 * Drives the cancel and pause buttons of a running transfer and reacts to Governor's kill-switch
 * events. The constructor passes the cancellation token to Governor and subscribes to its
 * kill-switch and resume events. The cancellation and pause token sources are supplied by the
 * creator and shared with it. Pausing or resuming flips the PauseTokenSource and sends a
 * TransferProcessMessage. A kill-switch event pauses the transfer, shows the attempt count and
 * starts a one-second countdown timer; the resume event reverses each of these steps.
 */
using System;
using System.Windows.Input;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Views;
using System.Windows;
using MeldaRix.Sync.MigrationEngine;
using Onboard.UI.ViewModels;
using Onboard.UI.Services;
using Onboard.UI.Messages;
using Unity;
using Onboard.UI.Resources;

namespace Onboard.UI.Controls.ViewModels
{
    public class TransferButtonPanelViewModel : BaseViewModel
    {
        private string _errorMessage = string.Empty;
        /// <summary>
        /// Its token is handed to Governor.CancellationToken in the constructor, so cancelling this
        /// source signals that token.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;
        PauseTokenSource _pauseTokenSource;
        /// <summary>
        /// Created anew on each accepted kill-switch event and null until the first one, which is
        /// why the resume handler checks for null.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;

        private bool _isInProgress;
        public bool IsInProgress
        {
            get
            {
                return _isInProgress;
            }
            set
            {
                _isInProgress = value;
                OnPropertyChanged(nameof(IsInProgress));
            }
        }

        private bool _isPaused;
        public bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                _isPaused = value;
                OnPropertyChanged(nameof(IsPaused));
            }
        }

        /// <summary>
        /// Blocks repeated kill-switch events from restarting the pause and countdown until a
        /// resume event clears it.
        /// </summary>
        private bool _isKillSwitched;
        public bool IsKillSwitched
        {
            get
            {
                return _isKillSwitched;
            }
            set
            {
                _isKillSwitched = value;
                OnPropertyChanged(nameof(IsKillSwitched));
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        private string _retryCountDown;
        public string RetryCountDown
        {
            get
            {
                return _retryCountDown;
            }
            set
            {
                _retryCountDown = value;
                OnPropertyChanged(nameof(RetryCountDown));
            }
        }

        /// <summary>
        /// Increased once per accepted kill-switch event and never reset, so the message shows 1,
        /// then 2, and so on across this view model's life.
        /// </summary>
        public int RetryAttempts { get; set; }

        public ICommand CancelTransferCommand { get; set; }

        public ICommand PauseTransferCommand { get; set; }


        /// <summary>
        /// Constructor. 
        /// </summary>
        public TransferButtonPanelViewModel(CancellationTokenSource cancellationTokenSource, PauseTokenSource pauseTokenSource, MessagingService messagingService)
            : base(messagingService)
        {
            _isPaused = false;
            _isKillSwitched = false; 
            _cancellationTokenSource = cancellationTokenSource;
            _pauseTokenSource = pauseTokenSource;
            // Governor gets the token before the handlers are attached.
            Governor.CancellationToken = cancellationTokenSource.Token;
            Governor.RaiseKillSwitchEvent += HandleKillSwitchEvent;
            Governor.RaiseResumeKillSwitchEvent += HandleResumeKillSwitchEvent;
            // CanCancelTransfer reports false once cancellation has been requested.
            CancelTransferCommand = new DelegateCommand(CancelTransfer, CanCancelTransfer);
            PauseTransferCommand = new DelegateCommand(PauseTransfer);
            IsInProgress = true;
            Messenger.Default.Register<TransferProcessMessage>(this, ReceiveTransferProcessMessage);
        }

        protected void CancelTransfer(object obj)
        {
            DialogBox cancelConfirmationMsgBox = new DialogBox(DialogType.Warning, AppResources.Cancel, AppResources.AreYouSureYouWantToCancel, AppResources.YesText, true, AppResources.NoText, true);
            var cancelCdecision = cancelConfirmationMsgBox.ShowDialog();
            // Cancellation goes ahead only on an explicit Yes. A No answer, or a dialog closed
            // with no result, leaves the transfer running.
            if (!(cancelCdecision.HasValue && cancelCdecision.Value))
            {
                return;
            }
            Logger.WriteInfoLog("User cancelled transfer.");
            _cancellationTokenSource.Cancel();

            // Only the token source is unpaused here; the IsPaused property and the Resumed
            // message are left as they are.
            if (_pauseTokenSource.IsPaused)
            {
                _pauseTokenSource.IsPaused = false;
            }
        }

        protected bool CanCancelTransfer(object obj)
        {
            return !_cancellationTokenSource.IsCancellationRequested;
        }

        /// <summary>
        /// Toggles pause state; the kill-switch handlers call this only when the state is not
        /// already the one they need.
        /// </summary>
        protected void PauseTransfer(object obj)
        {
            // The state is read from the token source rather than the IsPaused property, and both
            // are set together so they stay equal.
            if (!_pauseTokenSource.IsPaused)
            {
                // The chained assignment sets IsPaused first, raising its PropertyChanged, then
                // gives the same value to the token source.
                _pauseTokenSource.IsPaused = IsPaused = true;
                _messagingService.SendMessage(new TransferProcessMessage(TransferProcessStatus.Paused));
            }
            else
            {
                _pauseTokenSource.IsPaused = IsPaused = false;
                _messagingService.SendMessage(new TransferProcessMessage(TransferProcessStatus.Resumed));
            }
        }

        private void HandleKillSwitchEvent(object sender, KillSwitchEventArgs e)
        {
            // Ignoring repeats while the kill switch is active keeps a single countdown running
            // and raises the attempt count once per episode.
            if (IsKillSwitched)
            {
                return;
            }

            IsKillSwitched = true;
            IsInProgress = false;
            // A transfer the user had already paused stays paused.
            if (!_pauseTokenSource.IsPaused)
            {
                PauseTransfer(null);
            }
            RetryAttempts++;
            ErrorMessage = String.Format(AppResources.KillSwitchMessage, RetryAttempts);
            // e.WaitTime is read as a number of seconds.
            TimeSpan time = TimeSpan.FromSeconds(e.WaitTime);

            // The first tick comes one second after Start. With a WaitTime of 90, the ticks show
            // 00:01:30, 00:01:29 and so on down to 00:00:00, where the timer stops; the value then
            // drops to minus one second but is never shown. Ticks run on the application
            // dispatcher, which is the UI thread.
            timer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 1), System.Windows.Threading.DispatcherPriority.Normal, delegate
            {
                RetryCountDown = AppResources.KillSwitchResume + time.ToString("c");

                if (time == TimeSpan.Zero)
                {
                    this.timer.Stop();
                }
                time = time.Add(TimeSpan.FromSeconds(-1));

            }, Application.Current.Dispatcher);

            this.timer.Start();
        }

        /// <summary>
        /// Resumes by toggling the pause when the transfer is paused, whoever paused it.
        /// </summary>
        private void HandleResumeKillSwitchEvent(object sender, KillSwitchEventArgs e)
        {
            // This runs without a guard, so a resume event with no kill switch before it still
            // sets these flags and clears the message.
            IsKillSwitched = false;
            IsInProgress = true;
            if (_pauseTokenSource.IsPaused)
            {
                PauseTransfer(null);
            }
            ErrorMessage = string.Empty;
            // The timer is null when no kill-switch event has happened yet.
            if(timer!=null)
            {
            timer.Stop(); }
            RetryCountDown = string.Empty;
        }

        private void ReceiveTransferProcessMessage(TransferProcessMessage action)
        {
            // Paused and Resumed fall to the default branch; the kill-switch handlers set
            // IsInProgress themselves.
            switch (action.TransferProcessStatus)
            {
                case TransferProcessStatus.Started:
                    IsInProgress = true;
                    break;
                case TransferProcessStatus.Cancelled:
                    IsInProgress = false;
                    break;
                default:
                    break;
            }
        }
    }
}
