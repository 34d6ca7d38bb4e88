/*
 * Wraps a delegate as an ICommand whose availability is a plain flag, not a check of the
 * parameter. Execute does not consult CanExecute and does nothing when the action is null. Setting
 * IsEnabled raises CanExecuteChanged only on an actual change, and that event is what makes bound
 * controls re-query CanExecute.
 */
using System;
using System.Windows.Input;

namespace RALRAREX.Application.UI
{
    internal class GenericCommand : ICommand
    {
        #region Event Handler

        public event EventHandler CanExecuteChanged;

        #endregion

        #region Members

        private Action<object> mAction;
        private bool mCanExecute = true;

        #endregion

        #region Constructor

        public GenericCommand(Action<object> action, bool isEnabled = true)
        {
            mAction = action;
            mCanExecute = isEnabled;
        }

        #endregion

        #region ICommand Aufruf

        public bool CanExecute(object parameter)
        {
            return mCanExecute;
        }

        public void Execute(object parameter)
        {
            mAction?.Invoke(parameter);
        }

        #endregion

        #region Internal

        public bool IsEnabled
        {
            get { return mCanExecute; }
            set
            {
                // Assigning the same value raises no event.
                if (value != mCanExecute)
                {
                    mCanExecute = value;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #endregion
    }
}
