/*
 * Base view model for child screens that exposes a command returning the user to the home view.
 * The constructor creates the command; when run, it logs the action and sends an
 * UpdateMainViewMessage set to HomeView through the shared messaging service.
 */
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Services;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine;
using System.Windows.Input;


namespace Onboard.UI.ViewModels
{
    public class ChildBaseViewModel : BaseViewModel
    {
        #region Properties

        private ICommand _goHomeCommand;
        public ICommand GoHomeCommand
        {
            get { return _goHomeCommand; }
            private set
            {
                _goHomeCommand = value;
                // Raised so bindings pick up the command assigned in the constructor.
                OnPropertyChanged(nameof(GoHomeCommand));
            }
        }
        #endregion

        public ChildBaseViewModel(MessagingService messagingService) : base(messagingService)
        {
            GoHomeCommand = new DelegateCommand(GoHomeCommandHandler);
        }


        #region CommandHandlers
        private void GoHomeCommandHandler(object param)
        {
            Logger.WriteAppLog("GoHomeCommandHandler >>>").Forget();
            _messagingService.SendMessage<UpdateMainViewMessage>(new UpdateMainViewMessage() { MainView = MainView.HomeView });
        }
        #endregion
    }
}
