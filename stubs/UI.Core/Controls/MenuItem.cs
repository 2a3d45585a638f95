// Stand-in for UI.Core's menu item: a page of the menu, its view model, and whether it is shown.
using System.Windows;
using Jalterex.WPF.Base;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Controls
{
    /// <summary>What a page depends on: a connected device, or only the configuration.</summary>
    public enum DependOn
    {
        Device,
        Configuration
    }

    public class MenuItem : NotifyingObject
    {
        private bool _isVisible;
        private bool _isEnabled = true;

        public MenuItem(string name, ViewModel viewModel, Visibility visibility, DependOn dependOn)
        {
            UnlocalizedValue = name;
            ViewModel = viewModel;
            _isVisible = visibility == Visibility.Visible;
            DependOn = dependOn;
        }

        public string UnlocalizedValue { get; }
        public string DefaultCaption => UnlocalizedValue;
        public ViewModel ViewModel { get; }
        public DependOn DependOn { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (Set(ref _isVisible, value))
                    OnPropertyChanged(nameof(Visibility));
            }
        }

        public Visibility Visibility => IsVisible ? Visibility.Visible : Visibility.Collapsed;

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }
    }
}
