/*
 * Top-level view model that tracks which view model is current and shows notifications one at a
 * time. Messages from the default messenger drive it: view-change messages replace the current
 * view model, and notification messages join a queue. A login-success session message may first
 * await the uploader's login, then shows a queued notification if none is on screen. Each shown
 * notification closes on the close command or after ten seconds, and the next queued one follows.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Messages;
using Onboard.UI.Models;
using Onboard.UI.Services;
using System.Windows.Input;
using GalaSoft.MvvmLight.Views;
using System;
using Onboard.UI.Lib.Commands;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Timers;
using MeldaRix.Sync.MigrationEngine;
namespace Onboard.UI.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private BaseViewModel _currentViewModel;
        public BaseViewModel CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                _currentViewModel = value;
                this.OnPropertyChanged("CurrentViewModel");
            }
        }

        private string _shortDescription;
        public string ShortDescription
        {
            get => _shortDescription;
            set
            {
                _shortDescription = value;
                this.OnPropertyChanged("ShortDescription");
            }
        }

        private NotificationDetail _notificationDetail;
        public NotificationDetail NotificationDetail
        {
            get => _notificationDetail;
            set
            {
                _notificationDetail = value;
                this.OnPropertyChanged("NotificationDetail");
                // Visibility follows the detail, so setting null both clears and hides the
                // notification; ShowNextNotification relies on this when the queue is empty.
                this.NotificationVisible = value != null;
            }
        }

        /// <summary>
        /// Notifications waiting to be shown, first in first out; the one on screen has already
        /// been dequeued into NotificationDetail.
        /// </summary>
        private System.Collections.Generic.Queue<NotificationDetail> _notificationDetailQueue;

        private bool _notificationVisible;
        public bool NotificationVisible
        {
            get => _notificationVisible;
            set
            {
                _notificationVisible = value;
                this.OnPropertyChanged("NotificationVisible");
            }
        }

        /// <summary>
        /// One-shot auto-close timer for the notification on screen; null when none is shown or
        /// after it has fired.
        /// </summary>
        private System.Timers.Timer _closeNotificationTimer;

        public ICommand CloseNotificationCommand { get; set; }

        public MainViewModel(MessagingService messagingService) : base(messagingService)
        {
            this._notificationDetailQueue = new System.Collections.Generic.Queue<NotificationDetail>();

            CloseNotificationCommand = new DelegateCommand(CloseNotificationCommandHandler);

            Messenger.Default.Register<SessionMessage>(this, ReceiveSessionMessage);
            Messenger.Default.Register<ChangeViewModelMessage>(this, ReceiveChangeViewModelMessage);
            Messenger.Default.Register<ShowNotificationMessage>(this, HandleShowNotificationMessage);
        }

        #region Protected Methods
        protected System.Threading.Tasks.Task SetHomeFolder()
        {
            return UploadService.Uploader.MeldaRixLogin();
        }

        protected bool CanSetHomeFolder()
        {
            // True only when the uploader is configured and its root folder is still null.
            return UploadService.Uploader.IsConfigured && UploadService.Uploader.RootMeldaRixFolder == null;
        }
        #endregion

        #region Private Methods (Commands)
        private void ChangeViewModel(BaseViewModel viewModel)
        {
            this.CurrentViewModel = viewModel;
        }

        /// <summary>
        /// Closing advances to the next queued notification rather than only hiding the current
        /// one.
        /// </summary>
        private void CloseNotificationCommandHandler(object param)
        {
            this.ShowNextNotification();
        }

        #endregion

        #region Private Methods (Other)
        /// <summary>
        /// Replaces the shown notification with the next queued one, or clears it when the queue is
        /// empty, and arms a fresh timer for each one shown.
        /// </summary>
        private void ShowNextNotification()
        {
            // The old timer is disposed first so that it cannot close the notification shown next.
            if (_closeNotificationTimer != null)
            {
                _closeNotificationTimer.Dispose();
                _closeNotificationTimer = null;
            }

            if (this._notificationDetailQueue.Count == 0)
            {
                Logger.WriteAppLog("[ShowNextNotification] Nothing to show");
                this.NotificationDetail = null;
                return;
            }

            Logger.WriteAppLog("[ShowNextNotification] showing next");
            this.NotificationDetail = this._notificationDetailQueue.Dequeue();

            // 10000 ms with AutoReset false fires once, giving each notification a single
            // ten-second display.
            _closeNotificationTimer = new System.Timers.Timer(10000);
            _closeNotificationTimer.AutoReset = false;
            _closeNotificationTimer.Elapsed += (sender, args) =>
            {
                // Elapsed is raised off the UI thread, so the work is marshalled to the dispatcher
                // before bound properties and the timer field are touched.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // A timer replaced before its callback reached the dispatcher no longer
                    // matches the field, so its late callback returns instead of skipping a
                    // notification. For example, the user closes A just before ten seconds pass,
                    // and A's late callback finds B's timer in the field and does nothing.
                    if (!ReferenceEquals(sender, _closeNotificationTimer))
                    {
                        return;
                    }
                    _closeNotificationTimer.Dispose();
                    _closeNotificationTimer = null;
                    this.ShowNextNotification();
                });
            };
            _closeNotificationTimer.Start();
        }
        #endregion

        #region Private Methods (Navigation)
        private void ReceiveChangeViewModelMessage(ChangeViewModelMessage changeViewModelMessage)
        {
            this.CurrentViewModel = changeViewModelMessage.ViewModel;
        }
        #endregion

        #region Private Methods (Messaging)
        private void HandleShowNotificationMessage(Onboard.UI.Messages.ShowNotificationMessage message)
        {
            // Each notification is queued first and shown at once only if nothing is on screen;
            // otherwise it waits for the current one to close.
            this._notificationDetailQueue.Enqueue(message.NotificationDetail);
            if (this.NotificationDetail == null)
            {
                ShowNextNotification();
            }
        }

        /// <summary>
        /// Only LoginSucceeded is handled, and the login is awaited before any queued notification
        /// is shown.
        /// </summary>
        private async void ReceiveSessionMessage(SessionMessage message)
        {
            if (message.SessionMessageType == SessionMessageType.LoginSucceeded)
            {
                if (CanSetHomeFolder())
                {
                    await SetHomeFolder();
                }

                // Shows the first queued notification if none is on screen; with an empty queue
                // this only sets the detail to null again.
                if (this.NotificationDetail == null)
                {
                    ShowNextNotification();
                }

            }
        }
        #endregion

    }
}
