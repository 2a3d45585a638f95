/*
 * Runs the presets dialog. Load and save requests arrive through the Messenger as
 * PresetsMessageEventArgs. Each request resets the model, re-reads every preset XML file from the
 * presets folder, keeps those with the request's id and opens the dialog in the requested mode.
 * The commands then apply the selected preset to the table, write the current table to a new file,
 * delete a preset file, or just close. Each command hides the dialog first and reports its outcome
 * through notifications.
 */
using Configuration.Generator.Shared.XmlModels.Presets;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Properties;
using NORBETRA.Portation;
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Jalterex.WPF.Base;
using UI.Core.Communication.Events.Presets;
using UI.Core.Communication.Events.Notification;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Helpers.Enums;
using Jalterex.Wpf.Localization;
using Unity;

namespace NORBETRA.Configurator.DynamicTable.Presets
{
	public class PresetsViewModel : ViewModel
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private PresetsModel _model;
		public PresetsModel Model
		{
			get => _model;
			set => SetProperty(ref _model, value);
		}

		public RelayCommand LoadCommand { get; }
		public RelayCommand SaveCommand { get; }
		public RelayCommand CancelCommand { get; }
		public RelayCommand<Preset> DeleteCommand { get; }

		/// <summary>
		/// Both services are resolved from the container when the instance is created, so their
		/// registrations must exist before then.
		/// </summary>
		private readonly IAwaitableCallBackNotification _awaitableCallBackNotification = DependencyFactory.Container.Resolve<IAwaitableCallBackNotification>();

		private readonly IPresetManager _presetManager = DependencyFactory.Container.Resolve<IPresetManager>();

		public PresetsViewModel()
		{
			Model = new PresetsModel
			{
				Visible = false
			};

			LoadCommand = new RelayCommand(OnLoad);
			SaveCommand = new RelayCommand(OnSave);
			CancelCommand = new RelayCommand(OnCancel);
			DeleteCommand = new RelayCommand<Preset>(OnDelete);

			// PresetsMessageEventArgs messages, such as those DynamicTable's load and save buttons
			// send, reach OnNotification.
			Messenger.Instance.Subscribe<PresetsMessageEventArgs>(GetType(), OnNotification);
		}

		private async void OnLoad()
		{
			Model.Visible = false;

			if (Model.SelectedPreset == null)
			{
				return;
			}

			// Parameter changes apply only when the preset has Changes and TryGetParametersChanges
			// succeeds; PresetManager fails only on a null Parameters list. The user must then
			// confirm the message, and a failure result stops the load before the vault or the
			// table is touched.
			if (Model.SelectedPreset.Changes != null
				&& _presetManager.TryGetParametersChanges(Model.SelectedPreset.Changes.Parameters, out var parametersChanges))
			{
				var isPositiveChoice = await _awaitableCallBackNotification
					.Start(NotificationType.YesNo, Model.SelectedPreset.Changes.Message, "Confirmation");

				if (isPositiveChoice.IsFailure)
				{
					return;
				}

				PropertyVault.Default.UpdateVault(parametersChanges);
			}

			// Cells are written back by row and column into the table that came with the load
			// request.
			_presetManager.UpdateTableData(Model.TableData, Model.SelectedPreset.Cells);

			Messenger.Instance.Send(MessageNotificationEventArgs
				.Success($"{LanguageDictionary.Current.Translate("notification.preset", defaultValue: "Preset")} {Model.SelectedPreset.Name} {LanguageDictionary.Current.Translate("notification.load_successful", defaultValue: "load successful")}"));
		}

		private void OnSave()
		{
			Model.Visible = false;

			// The folder is created before the name is checked, so an empty name still leaves the
			// folder in place.
			if (!Directory.Exists(Model.PresetsSettingsPath))
			{
				Directory.CreateDirectory(Model.PresetsSettingsPath);
			}

			if (string.IsNullOrWhiteSpace(Model.NewPresetName))
			{
				Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.preset_is_empty", defaultValue: "Preset name can not be empty")));

				return;
			}

			// The name becomes the file name. PopulatePresetsList later restores Name from it,
			// which is how OnDelete finds the same file.
			var filePath = Path.Combine(Model.PresetsSettingsPath, Model.NewPresetName + ".xml");

			// An existing file is never overwritten; the user must pick another name.
			if (File.Exists(filePath))
			{
				Messenger.Instance.Send(MessageNotificationEventArgs
					.Failure($"{LanguageDictionary.Current.Translate("notification.save_preset_fail", defaultValue: "Unable to save preset")} {Model.NewPresetName},  {LanguageDictionary.Current.Translate("notification.preset_exist", defaultValue: "preset with this name already exists")}"));

				return;
			}

			var preset = _presetManager.GeneratePreset(Model.PresetId, Model.TableData);

			if (FileStore.Instance.XmlSerialize(preset, filePath).IsFailure)
			{
				Messenger.Instance.Send(MessageNotificationEventArgs
					.Failure($"{LanguageDictionary.Current.Translate("notification.save_preset_fail", defaultValue: "Unable to save preset")} {Model.NewPresetName}"));

				return;
			}

			Messenger.Instance.Send(MessageNotificationEventArgs
				.Success($"{LanguageDictionary.Current.Translate("notification.preset", defaultValue: "Preset")} {Model.NewPresetName} {LanguageDictionary.Current.Translate("notification.succesfully_saved", defaultValue: "successfully saved")}"));
		}

		private void OnCancel()
		{
			Model.Visible = false;
		}

		/// <summary>
		/// Confirmation comes before any file checks, and a missing folder or file is only logged.
		/// </summary>
		private async void OnDelete(Preset selectedPreset)
		{
			Model.Visible = false;

			var isPositiveChoice = await _awaitableCallBackNotification
				.Start(NotificationType.YesNo, $"Are you sure you want to delete {selectedPreset.Name} preset?", "Confirmation");

			if (isPositiveChoice.IsFailure)
			{
				return;
			}

			if (!Directory.Exists(Model.PresetsSettingsPath))
			{
				Log.Error($"Directory {Model.PresetsSettingsPath} does not exist");

				return;
			}

			var filePath = Path.Combine(Model.PresetsSettingsPath, selectedPreset.Name + ".xml");

			if (!File.Exists(filePath))
			{
				Log.Error($"File {filePath} does not exist");

				return;
			}

			File.Delete(filePath);

			Messenger.Instance.Send(MessageNotificationEventArgs.Success($"{LanguageDictionary.Current.Translate("notification.preset", defaultValue: "Preset")} {selectedPreset.Name} {LanguageDictionary.Current.Translate("notification.succesfully_deleted", defaultValue: "successfully deleted")}"));
		}

		/// <summary>
		/// For example, presets on disk with ids 3, 7 and 3 and a request for id 3 give two
		/// matching presets. An unknown Type returns before Visible is set.
		/// </summary>
		private void OnNotification(PresetsMessageEventArgs notification)
		{
			Model.Reset();

			PopulatePresetsList();

			Model.PresetId = notification.PresetId;
			Model.TableData = notification.PresetData;
			Model.ListOfMatchingPresets = Model.ListOfPresets.Where(x => x.Id == Model.PresetId).ToList();

			switch (notification.Type)
			{
				case PresetNotification.Save:
					Model.ViewType = PresetNotification.Save;
					break;

				case PresetNotification.Load:
					Model.ViewType = PresetNotification.Load;
					break;

				default:
					return;
			}

			// With no presets yet for this id there is nothing to load.
			if (Model.ViewType == PresetNotification.Load && Model.ListOfMatchingPresets.Count == 0)
			{
				Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.no_matching_presets", defaultValue: "There are no matching presets to load")));

				return;
			}

			Model.Visible = true;
		}

		/// <summary>
		/// Uses the PresetsDir setting, or a Presets folder under the user's Personal folder when
		/// that setting is null or empty. A missing folder leaves the list empty. Unreadable files
		/// are logged and skipped, and each preset's Name is set from its file name, replacing
		/// whatever the XML held.
		/// </summary>
		private void PopulatePresetsList()
		{
			Model.PresetsSettingsPath = string.IsNullOrEmpty(Settings.Default.PresetsDir)
				? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Presets") : Settings.Default.PresetsDir;

			if (!Directory.Exists(Model.PresetsSettingsPath))
			{
				Log.Error($"Directory {Model.PresetsSettingsPath} does not exist, there is nothing to populate");

				return;
			}

			var files = Directory.GetFiles(Model.PresetsSettingsPath, "*.xml");

			foreach (var file in files)
			{
				var presetResult = FileStore.Instance.XmlDeserialize<Preset>(file);

				if (presetResult.IsFailure)
				{
					Log.Error($"Failed to deserialize preset. Preset file name - {file}");

					continue;
				}

				var preset = presetResult.Value;

				preset.Name = Path.GetFileNameWithoutExtension(file);
				Model.ListOfPresets.Add(preset);
			}
		}
	}
}
