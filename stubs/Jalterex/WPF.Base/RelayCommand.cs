// Stand-in for the Jalterex MVVM commands: a command that runs a delegate.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Jalterex.WPF.Base
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        private EventHandler _canExecuteChanged;

        /// <summary>Raised on demand and, for WPF controls, whenever WPF asks commands again (as after input).</summary>
        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; CommandRequery.Follow(value, true); }
            remove { _canExecuteChanged -= value; CommandRequery.Follow(value, false); }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        private EventHandler _canExecuteChanged;

        /// <summary>Raised on demand and, for WPF controls, whenever WPF asks commands again (as after input).</summary>
        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; CommandRequery.Follow(value, true); }
            remove { _canExecuteChanged -= value; CommandRequery.Follow(value, false); }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(CommandParameter.To<T>(parameter));

        public void Execute(object parameter) => _execute(CommandParameter.To<T>(parameter));
    }

    internal static class CommandRequery
    {
        // Kept apart so that WPF is touched only when a control subscribes.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Follow(EventHandler handler, bool add)
        {
            if (add)
                CommandManager.RequerySuggested += handler;
            else
                CommandManager.RequerySuggested -= handler;
        }
    }

    internal static class CommandParameter
    {
        /// <summary>Turns a command parameter into T; text from XAML (e.g. "1") or another number type is converted.</summary>
        public static T To<T>(object parameter)
        {
            if (parameter is T value)
            {
                return value;
            }
            if (parameter is IConvertible convertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                return (T)Convert.ChangeType(convertible, typeof(T), CultureInfo.InvariantCulture);
            }
            return default(T);
        }
    }
}
