/*
 * Drives the I/O settings page. CreateControls builds the item controls through an IoGenerator,
 * stores the configuration, and routes clicks on item states to OnItemMouseUp. A click may ask the
 * user to enable codec 8 extended, and may ask to confirm a change that geozones depend on before
 * the item is checked. The view model also scans LV CAN program numbers from the device and writes
 * a chosen one through PropertyVault. InfiniteScan is delegated to the generator. CreateControls
 * must run before any click, because the geozone check reads the stored configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Geofencing;
using log4net;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;
using Jalterex.WPF.Base;
using Jalterex.WPF.Base.UserControls.StateSwitch;
using Jalterex.WPF.Base.Utils;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Conventions;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.Factory.Controls.Models;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Extensions;
using UI.Core.Interfaces;
using UI.Core.Utils;
using Unity;

namespace NORBETRA.Configurator.IO
{
    [DynamicContent(typeof(IoView))]
    public class IoViewModel : ConfigurableViewModelAbstract<IoConfiguration, IoModel>
    {
        private const string ExistingGeozoneIoDependenciesHeaderKey = "headers.geozone_io_dependencies_for_io_property_already_exist";
        private const string ExistingGeozoneIoDependenciesMessageKey = "messages.geozone_io_dependencies_for_io_property_already_exist";
        private const string GeozoneIdsHavingDependenciesMessageKey = "messages.geozone_ids_having_dependencies_for_io_property";
        private const string ExistingGeozoneIoDependenciesHeader = "Disable property";
        private const string ExistingGeozoneIoDependenciesMessage = "There are already one or more geozones that have configured I/O dependency for I/O property {0} (id: {1}). Would you like to disable this property?";
        private const string GeozoneIdsHavingDependenciesMessage = "Ids of geozones with configured I/O dependency for I/O property {0} (id: {1}): {2}";
        private const string CodecExtendedEnablingHeaderKey = "headers.codec_extended_enabling_header";
        private const string CodecExtendedEnablingMessageKey = "messages.codec_extended_enabling_message";
        private const string CodecExtendedEnablingHeader = "Codec 8 extended enable request";
        private const string CodecExtendedEnablingMessage = "Enabling this parameter would require codec 8 extended to be enabled. Would you like to enable it?";
        /// <summary>
        /// Ids of properties written through PropertyVault: the LV CAN program number and the data
        /// protocol.
        /// </summary>
        private const int LvCanProgramNumberId = 45002;
        private const int DataProtocolId = 113;
        private readonly ICommunication _commandExecutor;
        private readonly IConfigurationProvider _configurationProvider;
        /// <summary>
        /// Set while a program number scan runs; it disables the scan command.
        /// </summary>
        private bool _busy;
        private readonly ViewModelLocator _viewModelLocator;
        private readonly IoGenerator _ioGenerator;
        private IoConfiguration _ioConfiguration;
        
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IoViewModel()
        {
            ScanProgramNumberCommand = new AsyncCommand(OnScanProgramNumber, () => !_busy);
            // Setting a program number is allowed only when a nonzero one is selected.
            SetProgramNumberCommand =
                new AsyncCommand<ushort>(OnSetProgramNumber, () => Model.SelectedProgramNumber != 0);
            // Collaborators are fetched from the resource locator and container. Model is created
            // before the generator, which receives it.
            _commandExecutor = ResourceLocator.Find<CommandExecutor>(key: nameof(CommandExecutor));
            NavigateToUrl = new RelayCommand<string>(OnNavigateToUrl);
            _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
            _viewModelLocator = ResourceLocator.Find<ViewModelLocator>(nameof(ViewModelLocator));
            Model = new IoModel();
            _ioGenerator = new IoGenerator(Model, _configurationProvider);
        }

        public sealed override IoModel Model { get; set; }

        public override bool HaveInfiniteTask => true;

        public AsyncCommand ScanProgramNumberCommand { get; }
        public AsyncCommand<ushort> SetProgramNumberCommand { get; }
        public RelayCommand<string> NavigateToUrl { get; }

        private void OnNavigateToUrl(string url)
        {
            try
            {
                // Shell execution opens the URL with its default handler. Any exception is
                // ignored, so a failed launch leaves the page unchanged.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        private Task<Result> OnSetProgramNumber(ushort programNumber, CancellationToken cancellationToken)
        {
            // Writes the number into the LV CAN property and completes at once with Ok.
            PropertyVault.Default.UpdateProperty(LvCanProgramNumberId, programNumber);
            return Task.FromResult(Result.Ok());
        }

        private async Task OnScanProgramNumber(CancellationToken cancellationToken)
        {
            // Cleared in the finally block, so the scan command becomes available again even after
            // a failure or a thrown exception.
            _busy = true;

            try
            {
                var programNumbers = await _commandExecutor.OnGetLvCanProgramNumbers(cancellationToken);

                if (programNumbers.IsFailure)
                {
                    Log.Error("Failed to get CAN bus program numbers. Reason: "+ programNumbers.Error);
                    // On failure, logs and shows a translated notification, and keeps the previous
                    // program numbers.
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.get_can_numbers_fail", null, "Failed to get CAN bus program numbers") + ": " + programNumbers.Error));
                    return;
                }

                Model.CanProgramNumbers = programNumbers.Value;
            }
            finally
            {
                _busy = false;
            }
        }

        public Result CreateControls(IoConfiguration configuration)
        {
            // Stored for IsAnyGeozoneDependentFromIoProperty during later clicks.
            _ioConfiguration = configuration;

            Model.WikiUrl = configuration.WikiUrl;

            return _ioGenerator.CreateControls(_ioConfiguration, OnItemMouseUp);
        }

        private void OnItemMouseUp(StateItemBase stateItem, IoItem ioItem, IoTrackItem item)
        {
            // Collected before both checks, since the geozone check needs it.
            var zonesWithConfiguredIoDependencies = GetZonesWithConfiguredIoDependencies(item.Name.PropertyId);

            // The codec prompt does not stop the rest of the method; the geozone check below runs
            // whatever the answer.
            if (IsCodecExtendedIoWasEnabled(ioItem, stateItem))
            {
                var headerText = LanguageDictionary.Current.Translate(CodecExtendedEnablingHeaderKey,
                    defaultValue: CodecExtendedEnablingHeader);
                var messageText = LanguageDictionary.Current.Translate(CodecExtendedEnablingMessageKey,
                    defaultValue: CodecExtendedEnablingMessage);
                Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo(messageText, headerText, null,
                    commandExecute: s =>
                    {
                        // Yes sets the data protocol property; No does nothing.
                        ChangeDataProtocol();
                    },
                    commandReject: () =>
                    {
                    }));
            }

            if (IsAnyGeozoneDependentFromIoProperty(zonesWithConfiguredIoDependencies, stateItem, _ioConfiguration))
            {
                var headerText = LanguageDictionary.Current.Translate(ExistingGeozoneIoDependenciesHeaderKey,
                    defaultValue: ExistingGeozoneIoDependenciesHeader);

                var messageText = string.Format(LanguageDictionary.Current.Translate(ExistingGeozoneIoDependenciesMessageKey,
                        defaultValue: ExistingGeozoneIoDependenciesMessage), ioItem.Name, ioItem.IoId);

                // Joins the dependent zones' human-readable ids, passed through GenerateRanges,
                // with commas for the detail text.
                var geozoneIds = string.Join(", ", zonesWithConfiguredIoDependencies.Select(z => z.HumanReadableId).GenerateRanges());
                var additionalInfoMessageText = string.Format(LanguageDictionary.Current.Translate(GeozoneIdsHavingDependenciesMessageKey,
                    defaultValue: GeozoneIdsHavingDependenciesMessage), ioItem.Name, ioItem.IoId, geozoneIds);

                Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo(messageText, headerText, additionalInfoMessageText,
                    commandExecute: s => { stateItem.SetIsChecked(); },
                    commandReject: () =>
                    {
                    }));
            }
            else
            {
                // With no dependent geozones, the item is checked without asking.
                stateItem.SetIsChecked();
            }
        }

        private bool IsCodecExtendedIoWasEnabled(IoItem ioItem, StateItemBase stateItem)
        {
            // True only for an item flagged CodecExtended whose state is above zero.
            if (ioItem.CodecExtended && stateItem.State > 0)
                return true;
            return false;
        }

        private IList<Geozone> GetZonesWithConfiguredIoDependencies(string ioItemNamePropertyId)
        {
            var zonesWithConfiguredIoDependency = new List<Geozone>();

            var geofencingViewModel = _viewModelLocator.MenuViewModel.GeneratedMenuItems
                .FirstOrDefault(i => i.ViewModel is GeofencingViewModel)
                ?.ViewModel as GeofencingViewModel;

            // An empty list results when no geofencing page exists or any zone lacks a dependency
            // control, so no zone counts as dependent.
            if (geofencingViewModel == null || geofencingViewModel.Model.Zones.Any(z => z.IoDependencyControl == null))
            {
                return zonesWithConfiguredIoDependency;
            }

            foreach (var zone in geofencingViewModel.Model.Zones)
            {
                foreach (var dependencyInput in zone.IoDependencyControl.Items)
                {
                    var ioProperty = dependencyInput.IoProperty.Property as Int32DynamicProperty;

                    if (ioProperty != null)
                    {
                        // Only integer dependency properties are compared, by their text against
                        // the property id; for example, a value of 5 matches "5". A zone is added
                        // once per matching input, so it can appear more than once.
                        if (ioProperty.Value.ToString() == ioItemNamePropertyId)
                        {
                            zonesWithConfiguredIoDependency.Add(zone);
                        }
                    }
                }
            }

            return zonesWithConfiguredIoDependency;
        }

        private bool IsAnyGeozoneDependentFromIoProperty(IList<Geozone> dependentGeozones, StateItemBase stateItem, IoConfiguration configuration)
        {
            // No confirmation when nothing depends on the property, the item is already checked,
            // or its state is above zero.
            if (dependentGeozones.Count == 0 || stateItem.IsChecked || stateItem.State > 0)
                return false;

            var geofencingConfiguration = _configurationProvider.Provide().Value.GeofencingConfigurations.FirstOrDefault();
            string ioViewName = geofencingConfiguration?.GeozoneCollection.IoDependency?.DependentIoViewName;

            // Applies only when the configuration's name starts with the dependent view name,
            // ignoring case; for example, "io" matches "IO elements".
            if (string.IsNullOrWhiteSpace(ioViewName) || !configuration.Name.StartsWith(ioViewName, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }
        
        private void ChangeDataProtocol()
        {
            // Sets the data protocol property to 0x01, the value the codec prompt's Yes applies.
            PropertyVault.Default.UpdateProperty(DataProtocolId, 0x01);
        }

        public override async Task InfiniteScan(CancellationToken cancellationToken)
        {
            // Scanning for this page is done entirely by the generator.
            await _ioGenerator.InfiniteScan(cancellationToken);
        }
    }
}
