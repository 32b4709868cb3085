/*
 * Adapts delegates to ICommand. Execute and CanExecute forward to the stored delegates. With the
 * one-argument constructor the command is always executable and never raises CanExecuteChanged.
 * The three-argument constructor raises CanExecuteChanged on every PropertyChanged of the given
 * object, whatever property changed, so bound controls query CanExecute again.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace KeyLibrary
{
	public class DelegateCommand : ICommand
	{
		public event EventHandler CanExecuteChanged;

		private readonly Action<object> executeDelegate;
		private readonly Predicate<object> canExecuteDelegate;

		public DelegateCommand(Action<object> executeDelegate)
		{
			if(executeDelegate == null)
				throw new ArgumentNullException(nameof(executeDelegate));

			this.executeDelegate = executeDelegate;
			this.canExecuteDelegate = canAlwaysExecute;
		}

		public DelegateCommand(Action<object> executeDelegate, Predicate<object> canExecuteDelegate, INotifyPropertyChanged canExecuteContext)
		{
			if(executeDelegate == null)
				throw new ArgumentNullException(nameof(executeDelegate));

			if(canExecuteDelegate == null)
				throw new ArgumentNullException(nameof(canExecuteDelegate));

			if(canExecuteContext == null)
				throw new ArgumentNullException(nameof(canExecuteContext));

			this.executeDelegate = executeDelegate;
			this.canExecuteDelegate = canExecuteDelegate;

			canExecuteContext.PropertyChanged += this.triggerCanExecute;
		}

		public bool CanExecute(object parameter)
		{
			return this.canExecuteDelegate(parameter);
		}

		public void Execute(object parameter)
		{
			this.executeDelegate(parameter);
		}

		private void triggerCanExecute(object sender, PropertyChangedEventArgs args)
		{
			// The null-conditional call does nothing when no handler is subscribed.
			this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		private bool canAlwaysExecute(object param)
		{
			return true;
		}
	}
}
