using System;
using Jalterex.WPF.Base;
using UI.Core;

namespace NORBETRA.Configurator.Extensions
{
    /// <summary>
    /// The extensions screen, opened from the wizard; its back command returns to the wizard.
    /// </summary>
    [DynamicContent(typeof(ExtensionsView))]
    public class ExtensionsViewModel : ViewModel
    {
        public event Action OnNavigateBack;

        public ExtensionsViewModel()
        {
            NavigateBackCommand = new RelayCommand(() => OnNavigateBack?.Invoke());
        }

        public RelayCommand NavigateBackCommand { get; }
    }
}
