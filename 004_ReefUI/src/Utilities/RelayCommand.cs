/*
 * Wraps a delegate as an ICommand that is always enabled and runs the delegate with the command
 * parameter; CanExecuteChanged subscriptions are passed on to CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace ReefUI.Utilities {
    public class RelayCommand : ICommand {
        private readonly Action<object> execute;

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<object> execute) {
            this.execute = execute;
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public void Execute(object parameter) {
            execute(parameter);
        }
    }
}
