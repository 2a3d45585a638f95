using System;
using System.Collections.ObjectModel;
using System.Linq;
using Jalterex.WPF.Base;
using UI.Core.Controls;

namespace NORBETRA.Configurator.Menu
{
    public class SelectedMenuItemChangedEventArgs : EventArgs
    {
        public SelectedMenuItemChangedEventArgs(MenuItem menuItem)
        {
            MenuItem = menuItem;
        }

        public MenuItem MenuItem { get; }
    }

    /// <summary>
    /// The settings menu: the pages generated from the configuration and the one selected.
    /// </summary>
    public class MenuViewModel : ViewModel
    {
        private MenuItem _selectedMenuItem;

        public event EventHandler<SelectedMenuItemChangedEventArgs> SelectedMenuItemChanged = delegate { };

        public ObservableCollection<MenuItem> GeneratedMenuItems { get; } = new ObservableCollection<MenuItem>();

        public MenuItem SelectedMenuItem
        {
            get => _selectedMenuItem;
            set
            {
                if (SetProperty(ref _selectedMenuItem, value))
                {
                    SelectedMenuItemChanged(this, new SelectedMenuItemChangedEventArgs(value));
                }
            }
        }

        public void AddMenuItem(MenuItem menuItem)
        {
            GeneratedMenuItems.Add(menuItem);
        }

        public void ResetGeneratedMenu()
        {
            GeneratedMenuItems.Clear();
            SelectedMenuItem = null;
        }

        /// <summary>
        /// Selects the first shown and enabled page, and raises the change even when that page is
        /// already selected, so the shell returns to it from a reboot or records screen.
        /// </summary>
        public void SelectFirstVisibleItem()
        {
            _selectedMenuItem = GeneratedMenuItems.FirstOrDefault(i => i.IsVisible && i.IsEnabled);
            OnPropertyChanged(nameof(SelectedMenuItem));
            SelectedMenuItemChanged(this, new SelectedMenuItemChangedEventArgs(_selectedMenuItem));
        }

        /// <summary>
        /// Disables the pages that need the device; a disabled page that was selected is left for
        /// the first page still enabled.
        /// </summary>
        public void DisableDeviceDependent()
        {
            foreach (var menuItem in GeneratedMenuItems.Where(i => i.DependOn == DependOn.Device))
            {
                menuItem.IsEnabled = false;
            }

            if (_selectedMenuItem != null && !_selectedMenuItem.IsEnabled)
            {
                SelectFirstVisibleItem();
            }
        }
    }
}
