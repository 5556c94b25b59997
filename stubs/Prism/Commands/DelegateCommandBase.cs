// Stand-in for Prism 7.0 (Prism.Core), written from the app's callers.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Prism.Common;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>Raises CanExecuteChanged, on the Xamarin.Forms main thread when there is one.</summary>
        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            // Handlers run through Xamarin.Forms' main thread, or inline when there is no
            // platform; Prism posts to the SynchronizationContext captured at construction.
            MainThread.Post(() => handler(this, EventArgs.Empty));
        }

        void ICommand.Execute(object parameter) => ExecuteCore(parameter);
        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);

        protected abstract void ExecuteCore(object parameter);
        protected abstract bool CanExecuteCore(object parameter);

        /// <summary>Re-raises CanExecuteChanged whenever the property named by the expression
        /// (<c>() => Owner.Prop</c> or <c>() => Prop</c>) changes on its owner.</summary>
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            if (!(propertyExpression?.Body is MemberExpression member))
                throw new ArgumentException("Expected a property expression like () => Property.", nameof(propertyExpression));
            var ownerExpression = member.Expression;
            object owner = ownerExpression == null ? null
                : Expression.Lambda(ownerExpression).Compile().DynamicInvoke();
            if (!(owner is INotifyPropertyChanged npc))
                throw new ArgumentException("The observed property's owner must implement INotifyPropertyChanged.", nameof(propertyExpression));
            var name = member.Member.Name;
            // Only the owner found now is watched, and repeats are allowed; Prism throws on a
            // repeated expression and follows nested property chains.
            npc.PropertyChanged += (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) RaiseCanExecuteChanged();
            };
        }
    }
}
