// Stand-in for the Jalterex MVVM commands: commands that run a cancellable task, with a command that cancels it.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Jalterex.WPF.Base
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
    }

    public abstract class AsyncCommandBase : Model, IAsyncCommand
    {
        private readonly Func<bool> _canExecute;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isRunning;

        protected AsyncCommandBase(Func<bool> canExecute)
        {
            _canExecute = canExecute;
            CancelCommand = new RelayCommand(() => _cancellationTokenSource?.Cancel(), () => IsRunning);
        }

        private EventHandler _canExecuteChanged;

        /// <summary>Raised when the running state changes and, for WPF controls, whenever WPF asks commands again (as after input).</summary>
        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; CommandRequery.Follow(value, true); }
            remove { _canExecuteChanged -= value; CommandRequery.Follow(value, false); }
        }

        public ICommand CancelCommand { get; }

        public bool IsRunning
        {
            get => _isRunning;
            private set
            {
                if (SetProperty(ref _isRunning, value))
                {
                    _canExecuteChanged?.Invoke(this, EventArgs.Empty);
                    ((RelayCommand)CancelCommand).RaiseCanExecuteChanged();
                }
            }
        }

        public bool CanExecute(object parameter) => !IsRunning && (_canExecute == null || _canExecute());

        public async void Execute(object parameter) => await ExecuteAsync(parameter);

        /// <summary>Runs the task; a run stopped through CancelCommand ends quietly.</summary>
        public async Task ExecuteAsync(object parameter)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            IsRunning = true;
            try
            {
                await Run(parameter, _cancellationTokenSource.Token);
            }
            catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
            {
            }
            finally
            {
                IsRunning = false;
            }
        }

        protected abstract Task Run(object parameter, CancellationToken cancellationToken);
    }

    public class AsyncCommand : AsyncCommandBase
    {
        private readonly Func<CancellationToken, Task> _execute;

        public AsyncCommand(Func<CancellationToken, Task> execute, Func<bool> canExecute = null) : base(canExecute)
        {
            _execute = execute;
        }

        protected override Task Run(object parameter, CancellationToken cancellationToken) => _execute(cancellationToken);
    }

    public class AsyncCommand<T> : AsyncCommandBase
    {
        private readonly Func<T, CancellationToken, Task> _execute;

        public AsyncCommand(Func<T, CancellationToken, Task> execute, Func<bool> canExecute = null) : base(canExecute)
        {
            _execute = execute;
        }

        protected override Task Run(object parameter, CancellationToken cancellationToken) => _execute(CommandParameter.To<T>(parameter), cancellationToken);
    }
}
