/*
 * Defines the shared parent side of a screen: a title, an optional subtitle, one child view model
 * and a row of buttons, each described by a ButtonInfo. Children install themselves by calling
 * UpdateChildViewModel with their buttons, which replaces the child and the whole button row in
 * one call.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Onboard.UI.ViewModels
{
    public class ButtonInfo
    {
        public string Text { get; set; }
        public ICommand Command { get; set; }
        public ButtonStyle ButtonStyle { get; set; }
        /// <summary>
        /// Maps ButtonStyle to a style key name. Reading it throws ArgumentException for any value
        /// other than Primary or Secondary.
        /// </summary>
        public string StyleText
        {
            get
            {
                switch (ButtonStyle)
                {
                    case ButtonStyle.Primary:
                        return "PrimaryCTAStyle";
                    case ButtonStyle.Secondary:
                        return "SecondaryCTAStyle";
                    default:
                        throw new System.ArgumentException("Invalid button style");
                }
            }
        }
    }

    public class ParentBaseViewModel : BaseViewModel
    {
        private string _description = string.Empty;
        private string _subDescription = string.Empty;
        private BaseViewModel _childViewModel;

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string SubDescription
        {
            get { return _subDescription; }
            set
            {
                _subDescription = value;
                OnPropertyChanged(nameof(SubDescription));
                // Also notifies IsSubDescriptionPresent, because that property is computed from
                // this field and raises no change of its own.
                OnPropertyChanged(nameof(IsSubDescriptionPresent));
            }
        }

        public bool IsSubDescriptionPresent => _subDescription.Length > 0;

        public BaseViewModel ChildViewModel
        {
            get { return _childViewModel; }
            // The setter is private, so UpdateChildViewModel is the only way to change the child,
            // and the button row is replaced along with it.
            private set
            {
                _childViewModel = value;
                OnPropertyChanged(nameof(ChildViewModel));
            }
        }

        public ObservableCollection<ButtonInfo> Buttons { get; set; }
        

        public ParentBaseViewModel(MessagingService messagingService) : base(messagingService)
        {
            Buttons = new ObservableCollection<ButtonInfo>(); 
        }

        /// <summary>
        /// The child is set before the buttons are replaced. Passing null leaves the button row
        /// empty rather than keeping the previous child's buttons.
        /// </summary>
        public void UpdateChildViewModel(BaseViewModel childViewModel, List<ButtonInfo> buttons = null)
        {
            ChildViewModel = childViewModel;
            Buttons.Clear();
            if (buttons != null)
            {
                buttons.ForEach(Buttons.Add);
            }
        }
    }
}
