// Stand-in for UI.Core's page view-model and model bases: a model, an optional endless poll started on page init and cancelled on cleanup.
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.WPF.Base;
using UI.Core.Factory.Controls;

namespace UI.Core.Interfaces
{
    public abstract class ModelAbstract : Model
    {
    }

    /// <summary>A page model whose controls are generated from the configuration.</summary>
    public abstract class ConfigurableModelAbstract : ModelAbstract
    {
        private ObservableCollection<ControlBase> _controls = new ObservableCollection<ControlBase>();

        public ObservableCollection<ControlBase> Controls
        {
            get => _controls;
            set => SetProperty(ref _controls, value);
        }
    }

    public abstract class ViewModelAbstract<TModel> : ViewModel where TModel : ModelAbstract
    {
        private CancellationTokenSource _infiniteTask;

        public virtual TModel Model { get; set; }

        /// <summary>When true, <see cref="InfiniteScan"/> runs from page init until cleanup.</summary>
        public virtual bool HaveInfiniteTask => false;

        public virtual Task InfiniteScan(CancellationToken cancellationToken) => Task.CompletedTask;

        /// <summary>Runs on each page init, before the poll starts.</summary>
        public virtual void OnInit()
        {
        }

        public override void OnChangedInit()
        {
            OnInit();
            if (!HaveInfiniteTask || (_infiniteTask != null && !_infiniteTask.IsCancellationRequested))
                return;
            _infiniteTask = new CancellationTokenSource();
            InfiniteScan(_infiniteTask.Token);
        }

        public override void OnChangeCleanup()
        {
            _infiniteTask?.Cancel();
        }
    }

    /// <summary>A page built from one configuration item.</summary>
    public abstract class ConfigurableViewModelAbstract<TConfiguration, TModel> : ViewModelAbstract<TModel> where TModel : ConfigurableModelAbstract
    {
    }
}
