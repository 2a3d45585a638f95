/*
 * Backs the bottom menu bar. Its commands open floating panels for settings, language or info by
 * sending FloatingViewChangeEvent through the messenger, and open links in the shell. It watches
 * the shared current device and swaps which of the settings and language icons is shown as the
 * mode changes between offline and other modes.
 */
using System;
using System.Diagnostics;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Events;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Device;
using UI.Core.EventMessenger;

namespace NORBETRA.Configurator.MenuBottom
{
    public class MenuBottomViewModel : ViewModel
    {
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));

        public MenuBottomViewModel(IApplyBrand applyBrand)
        {
            ApplyBrand = applyBrand;
            // Subscribed for the lifetime of this view model; the initial icon state below matches
            // offline mode until the device reports a change.
            _currentDevice.PropertyChanged += CurrentDevice_PropertyChanged;

            ShowSettings = new RelayCommand(OnShowSettings);
            ShowLocalization = new RelayCommand(OnShowLocalization);
            ShowInfo = new RelayCommand(OnShowInfo);
            NavigateToUrl = new RelayCommand<string>(OnNavigationToUrl);

            ShowSettingsIcon = false;
            ShowLanguageIcon = true;
        }

        public IApplyBrand ApplyBrand { get; }

        private bool _showSettingsIcon;

        public bool ShowSettingsIcon
        {
            get => _showSettingsIcon;
            set => SetProperty(ref _showSettingsIcon, value);
        }

        private bool _showLanguageIcon;

        public bool ShowLanguageIcon
        {
            get => _showLanguageIcon;
            set => SetProperty(ref _showLanguageIcon, value);
        }

        public RelayCommand<string> NavigateToUrl { get; }

        public RelayCommand ShowSettings { get; }

        public RelayCommand ShowLocalization { get; }

        public RelayCommand ShowInfo { get; }

        private void CurrentDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to ConfigurationType changes, compared case-insensitively by name.
            if (0 == string.Compare(e.PropertyName, nameof(_currentDevice.ConfigurationType), StringComparison.OrdinalIgnoreCase))
            {
                // Offline shows the language icon and hides settings; any other mode does the
                // reverse and closes any open floating panel by sending None.
                if (_currentDevice.ConfigurationType == UI.Core.Conventions.ConfigurationType.Offline)
                {
                    ShowSettingsIcon = false;
                    ShowLanguageIcon = true;
                    return;
                }
                ShowSettingsIcon = true;
                ShowLanguageIcon = false;
                Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.None));
            }
        }

        private void OnNavigationToUrl(string url)
        {
            try
            {
                // UseShellExecute lets a URL open in its default handler; any failure to start it
                // is swallowed, so the command does not throw.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception)
            {
                // Unable to open link that was set
            }
        }

        /// <summary>
        /// Each show command only sends an event; whoever handles FloatingViewChangeEvent decides
        /// what opens.
        /// </summary>
        private void OnShowSettings()
        {
            Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.Settings));
        }

        private void OnShowLocalization()
        {
            Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.Language));
        }

        private void OnShowInfo()
        {
            Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.Info));
        }
    }
}
