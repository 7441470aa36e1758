/*
 * Backs a modal message dialog: the static Show builds an instance, chooses which Yes/No/Cancel
 * buttons are visible from the button type, then opens a topmost CustomMessageBox bound to it.
 * Opening blocks until the window closes. A button click runs ButtonCommand with an ActionButton
 * parameter, which stores the matching DialogResult and closes the window kept by ShowDialog. The
 * checkbox state and that result are then copied into a MessageResult for the caller.
 * CommandHandler adapts an Action<ActionButton> to ICommand by casting the command parameter.
 */
using TorlaRio.Core.I18n;
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;

namespace TorlaRio.Core.UI.Dialogs
{
    public class CustomDialogMessage : INotifyPropertyChanged
    {
        ICommand buttonCommand;
        bool isChecked = true;
        /// <summary>
        /// Assigned only in ShowDialog; the click handlers call Close on it, so they depend on the
        /// window having been opened first.
        /// </summary>
        Window window = null;
        public string Message { get; set; }

        public string CheckboxText { get; set; }

        public bool CheckboxChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsCheckboxChecked");
            }
        }
        public string Title { get; set; }

        public Visibility YesButtonVisibility { get; set; }

        public Visibility NoButtonVisibility { get; set; }

        public Visibility CancelButtonVisibility { get; set; }

        public DialogMsg.DialogResult DlgResult { get; set; }

        /// <summary>
        /// Each read builds a new CommandHandler that routes the parameter to ButtonClicked.
        /// </summary>
        public ICommand ButtonCommand { get { return buttonCommand ?? new CommandHandler(param => ButtonClicked((ActionButton)param), true); } }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Private, so instances come only from the static Show.
        /// </summary>
        CustomDialogMessage(string message, string chbkText, string title, DialogMsg.ButtonType button, DialogMsg.IconType icon)
        {
            this.Message = message;
            this.CheckboxText = chbkText;
            this.Title = title;
            SetButtonControls(button);
        }

        public static MessageResult Show(string message, string chbkText, string title, DialogMsg.ButtonType button, DialogMsg.IconType icon)
        {
            return new CustomDialogMessage(message, chbkText, title, button, icon).Show();
        }

        /// <summary>
        /// Reads the result after ShowDialog returns, so it holds whatever a click stored; if the
        /// window is closed without a button, DlgResult keeps its default value.
        /// </summary>
        MessageResult Show()
        {
            ShowDialog();
            return MessageResult();
        }

        void ShowDialog()
        {
            window = new CustomMessageBox(this);
            window.Topmost = true;
            window.ShowDialog();
        }

        /// <summary>
        /// The caller gets a plain snapshot of the checkbox state and result, not this bound
        /// object.
        /// </summary>
        MessageResult MessageResult()
        {
            MessageResult messageResult = new MessageResult();
            messageResult.CheckboxChecked = this.CheckboxChecked;
            messageResult.DlgResult = this.DlgResult;
            return messageResult;
        }

        /// <summary>
        /// For example, YesNo shows Yes and No and collapses Cancel; any value other than YesNo or
        /// YesNoCancel collapses all three buttons.
        /// </summary>
        void SetButtonControls(DialogMsg.ButtonType button)
        {
            switch (button)
            {
                case DialogMsg.ButtonType.YesNo:
                    YesButtonVisibility = Visibility.Visible;
                    NoButtonVisibility = Visibility.Visible;
                    CancelButtonVisibility = Visibility.Collapsed;
                    break;
                case DialogMsg.ButtonType.YesNoCancel:
                    YesButtonVisibility = Visibility.Visible;
                    NoButtonVisibility = Visibility.Visible;
                    CancelButtonVisibility = Visibility.Visible;
                    break;
                default:
                    YesButtonVisibility = Visibility.Collapsed;
                    NoButtonVisibility = Visibility.Collapsed;
                    CancelButtonVisibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Any ActionButton other than Yes, No or Cancel does nothing, and the window stays open.
        /// </summary>
        void ButtonClicked(ActionButton button)
        {
            switch (button)
            {
                case ActionButton.Yes:
                    YesClicked();
                    break;
                case ActionButton.No:
                    NoClicked();
                    break;
                case ActionButton.Cancel:
                    CancelClicked();
                    break;
            }
        }

        /// <summary>
        /// The result is stored before Close so it is already set when the blocking ShowDialog
        /// returns.
        /// </summary>
        void YesClicked()
        {
            DlgResult = DialogMsg.DialogResult.Yes;
            window.Close();
        }

        void NoClicked()
        {
            DlgResult = DialogMsg.DialogResult.No;
            window.Close();
        }

        void CancelClicked()
        {
            DlgResult = DialogMsg.DialogResult.Cancel;
            window.Close();
        }
    }

    public class CommandHandler : ICommand
    {
        Action<ActionButton> _action;
        bool _canExecute;
        public CommandHandler(Action<ActionButton> action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Returns the constructor flag unchanged, so the command's enabled state never changes
        /// after creation.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Unboxing cast: a parameter that is not an ActionButton throws here before the action
            // runs.
            ActionButton button = (ActionButton)parameter;
            _action(button);
        }
    }
}
