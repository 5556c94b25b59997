// Stand-in for Prism 7.0 (Prism.Core), written from the app's callers.
using System;

namespace Prism.Commands
{
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        /// <summary>
        /// Prism's constructor rejects a non-nullable value-type T; this stub accepts one, turning
        /// null into default(T).
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _execute(parameter);

        public bool CanExecute(T parameter) => _canExecute(parameter);

        protected override void ExecuteCore(object parameter) => Execute(Cast(parameter));

        protected override bool CanExecuteCore(object parameter) => CanExecute(Cast(parameter));

        private static T Cast(object parameter) => parameter == null ? default(T) : (T)parameter;
    }
}
