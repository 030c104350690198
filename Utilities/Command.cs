/*
 * Implements ICommand by forwarding Execute and CanExecute to the delegates passed in;
 * CanExecuteChanged fires only when RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace Utilities
{
	public class Command : ICommand
	{
		private readonly System.Action<object> execute;

		private readonly System.Func<object, bool> canExecute;

		public Command(System.Action<object> execute, System.Func<object, bool> canExecute = null)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// With no canExecute given, the command always reports it can run.
		/// </summary>
		public bool CanExecute(object parameter) => this.canExecute == null || this.canExecute(parameter);

		public void Execute(object parameter) => this.execute(parameter);

		public void RaiseCanExecuteChanged() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}
}
