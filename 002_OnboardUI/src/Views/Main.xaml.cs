/*
 * Hosts the application's main window: it routes dispatcher crashes to MainUnhandledException,
 * subscribes to messenger traffic that shows, hides or closes the window, starts a PacketReceiver
 * and puts a tray icon in the notification area. Every close attempt passes through
 * MainWindow_Closing, where ShouldCloseWindow cancels it while an upload is running unless a crash
 * has already been recorded. The crash path logs the exception, stores it in m_unhandledException,
 * reports it, shows an error dialog if the window is visible, and then calls Close. Because the
 * exception is stored first, that Close gets past the transfer check. A window hook installed on
 * Loaded only logs why the window is closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ToolTipIcon = System.Windows.Forms.ToolTipIcon;
using Onboard.UI.Pipes;
using Onboard.UI.Pipes.Packets;
using Onboard.UI.Messages;
using Onboard.UI.ViewModels;
using MeldaRix.Sync.MigrationEngine;
using Unity;
using System.Windows.Interop;
using System.Windows.Threading;
using Onboard.UI.Helpers;

namespace Onboard.UI.Views
{
    public partial class Main : Window
    {
        /// <summary>
        /// Win32 message ids, compared in WindowProc against the messages reaching this window's
        /// handle.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Set only by the crash handler; a non-null value lets ShouldCloseWindow allow closing
        /// during a transfer.
        /// </summary>
        private Exception m_unhandledException;
        private PacketReceiver m_packetReceiver;
        private NotifyIcon m_notifyIcon;

        public Main(MainViewModel mainViewModel)
        {
            InitializeComponent();

            // Exceptions thrown on this window's dispatcher thread and not caught elsewhere are
            // sent to MainUnhandledException.
            Dispatcher.UnhandledException += MainUnhandledException;

            DataContext = mainViewModel;

            // Each registration uses this window as the recipient, so these handlers run for
            // messages sent through Messenger.Default.
            Messenger.Default.Register<SessionMessage>(this, (action) => ReceieveSessionViewMessage(action));
            Messenger.Default.Register<MainWindowActionMessage>(this, (action) => HandleMainWindowActionMessage(action));
            Messenger.Default.Register<PacketReceivedMessage>(this, HandlePacketReceivedMessage);
            Messenger.Default.Register<ShowTrayNotificationMessage>(this, HandleShowTrayNotificationMessage);

            // Started here and stopped only in MainWindow_Closing, and only when the close goes
            // ahead.
            m_packetReceiver = new PacketReceiver();
            m_packetReceiver.Start();

            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;

            m_notifyIcon = new NotifyIcon();
            // The icon comes from a resource compiled into the application and is read through a
            // pack URI.
            var stream = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/SFIcon.ico")).Stream;

            m_notifyIcon.Icon = new Icon(stream);
            m_notifyIcon.Visible = true;
            m_notifyIcon.DoubleClick += NotifyIcon_DoubleClick;
            m_notifyIcon.Text = "MeldaRix Migration Tool";
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.WriteAppLog("[MainWindow_Loaded] >>>");
            {
                // The hook is added on Loaded because the window then has a Win32 handle, so the
                // presentation source can be cast to HwndSource.
                HwndSource source = (HwndSource)PresentationSource.FromDependencyObject(this);
                source.AddHook(new HwndSourceHook(WindowProc));
            }
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // Targets Application.Current.MainWindow rather than this instance, bringing it back
            // after it was hidden to the tray.
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Activate();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs cancelEventArgs)
        {
            Logger.WriteAppLog("MainWindow_Closing >>>");
            if (ShouldCloseWindow())
            {
                // On an allowed close the receiver is stopped and the tray icon hidden before the
                // log is closed, so both steps can still log.
                m_packetReceiver.Stop();
                m_packetReceiver = null;
                Logger.WriteAppLog("Hiding _notifyIcon");
                m_notifyIcon.Visible = false;
                Logger.CloseAppLog();
            }
            else
            {
                // Cancelling keeps the window open, for example when the user closes it during an
                // upload.
                cancelEventArgs.Cancel = true;
            }
        }

        private bool ShouldCloseWindow()
        {
            UploadViewModel uploadViewModel =
                UnityContainerProvider.Current.UnityContainer.Resolve<UploadViewModel>();
            // With no transfer running the window may always close; the crash check only matters
            // while a transfer is running.
            if (!uploadViewModel.IsTransferInProgress)
            {
                return true;
            }

            if (m_unhandledException != null)
            {
                return true;
            }

            // The warning is modal; once it is dismissed, false is returned and the caller cancels
            // the close.
            DialogBox closeDialog =
                new DialogBox(
                    DialogType.Warning,
                    UI.Resources.AppResources.TransferInProgressWarningTitle,
                    UI.Resources.AppResources.TransferInProgressWarning_AppClose,
                    "OK");

            closeDialog.ShowDialog();
            return false;
        }

        /// <summary>
        /// async void so the handler can await logging; e.Handled is set before the first await, so
        /// the dispatcher leaves the process up while the crash is recorded, reported and shown.
        /// </summary>
        private async void MainUnhandledException(
            Object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            try
            {
                await Logger.WriteAppLog(
                    $"[MAIN] An unhandled exception has occured during application execution. {e.Exception}");

                // Stored before HandleException so that its final Close passes ShouldCloseWindow
                // even mid-transfer.
                m_unhandledException = e.Exception;
                HandleException();
            }
            catch
            {
            }
        }

        private async void HandleException()
        {
            await Logger.WriteAppLog("Reporting crash...");
            Helpers.ReportIssueHelper.ReportCrash(m_unhandledException);

            // The error dialog is skipped when the window is hidden, such as when it sits in the
            // tray.
            if (Application.Current.MainWindow.IsVisible)
            {
                DialogBox errorDialog =
                    new DialogBox(
                        DialogType.Error,
                        UI.Resources.AppResources.ProblemInApp,
                        string.Format(
                            UI.Resources.AppResources.Error_UnhandledException,
                            Logger.LogPathForDisplay),
                        "OK");

                errorDialog.ShowDialog();
            }

            // Runs the normal Closing path, which now allows the close because
            // m_unhandledException is set.
            Close();
        }

        private void HandleMainWindowActionMessage(MainWindowActionMessage message)
        {
            switch (message.MainWindowAction)
            {
                case MainWindowAction.Close:

                    Close();
                    break;
                case MainWindowAction.Hide:

                    Hide();
                    break;
                case MainWindowAction.Show:

                    Show();
                    break;
            }
        }

        private void ReceieveSessionViewMessage(SessionMessage message)
        {
            switch (message.SessionMessageType)
            {
                case SessionMessageType.LoginSucceeded:
                    {
                        // A non-null argument set means the app was started by the Windows
                        // scheduler, so a login there leaves the window hidden.
                        var isUploadFromScheduler = Onboard.UI.Scheduler.SchedulerArgumentsProvider.ArgumentsFromWindowsScheduler != null;
                        if (!isUploadFromScheduler)
                        {
                            Show();
                        }
                        break;
                    }
                case SessionMessageType.LogoutSucceeded:
                    Hide();
                    break;
            }
        }

        private void HandlePacketReceivedMessage(PacketReceivedMessage message)
        {
            switch (message.Packet.PacketType)
            {
                case PacketType.ShowWindow:

                    Logger.WriteAppLog("[HandlePacketReceivedMessage] >>>");
                    //Forcing the run on UI thread the same way it is done on DispatcherHelper as a last resort in case something goes wrong in the bootstrapping process since the DispatcherHelper depends on the bootstrapper to work 
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowCurrentMainWindow();
                    });

                    break;
                // Packet types other than ShowWindow are ignored.
                default:

                    break;
            }
        }

        private void HandleShowTrayNotificationMessage(ShowTrayNotificationMessage message)
        {
            // Shows a balloon with an info icon for 5000 milliseconds, using the title and text
            // carried by the message.
            m_notifyIcon.ShowBalloonTip(5000, message.Title, message.SubText, ToolTipIcon.Info);
        }
        
        private void ShowCurrentMainWindow()
        {
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow == null)
            {
                Logger.WriteAppLog($"Current main window is null");
            }
            else
            {
                Logger.WriteAppLog($"Current main window is not null, type: {mainWindow.GetType()?.ToString()}");
            }
            mainWindow.Show();
            mainWindow.Activate();
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_ENDSESSION:
                case WM_QUERYENDSESSION:
                    Logger.WriteAppLog("[MainWindow] Close reason: WindowsShutDown");
                    break;

                case WM_SYSCOMMAND:
                    // The low four bits of wParam are masked off before comparing; for example,
                    // 0xF061 & 0xFFF0 gives 0xF060, which matches SC_CLOSE.
                    int command = wParam.ToInt32() & 0xfff0;
                    if (command == SC_CLOSE)
                    {
                        Logger.WriteAppLog("[MainWindow] Close reason: User");
                    }
                    break;
            }
            // Returning zero without setting handled lets WPF go on processing every message; the
            // hook only logs.
            return IntPtr.Zero;
        }
    }
}
