/*
 * Holds the state of the presets dialog: whether it shows and in which mode, the preset id and
 * table it acts on, the presets read from disk and those matching the id, the selection, the new
 * name and the folder path. Every setter goes through SetProperty.
 */
using Configuration.Generator.Shared.XmlModels.Presets;
using System.Collections.Generic;
using System.Data;
using Jalterex.WPF.Base;
using UI.Core.Helpers.Enums;

namespace NORBETRA.Configurator.DynamicTable.Presets
{
	public class PresetsModel : Model
	{
		/// <summary>
		/// Both lists start empty and non-null because Reset clears them in place rather than
		/// replacing them.
		/// </summary>
		public PresetsModel()
		{
			ListOfPresets = new List<Preset>();

			ListOfMatchingPresets = new List<Preset>();
		}

		private PresetNotification _viewType;
		public PresetNotification ViewType
		{
			get => _viewType;
			set => SetProperty(ref _viewType, value);
		}

		private bool _visible;
		public bool Visible
		{
			get => _visible;
			set => SetProperty(ref _visible, value);
		}

		private string _newPresetName;
		public string NewPresetName
		{
			get => _newPresetName;
			set => SetProperty(ref _newPresetName, value);
		}

		private List<Preset> _listOfPresets;
		public List<Preset> ListOfPresets
		{
			get => _listOfPresets;
			set => SetProperty(ref _listOfPresets, value);
		}

		private List<Preset> _listOfMatchingPresets;
		public List<Preset> ListOfMatchingPresets
		{
			get => _listOfMatchingPresets;
			set => SetProperty(ref _listOfMatchingPresets, value);
		}

		private Preset _selectedPreset;
		public Preset SelectedPreset
		{
			get => _selectedPreset;
			set => SetProperty(ref _selectedPreset, value);
		}

		private int _presetId;
		public int PresetId
		{
			get => _presetId;
			set => SetProperty(ref _presetId, value);
		}

		private DataTable _tableData;
		public DataTable TableData
		{
			get => _tableData;
			set => SetProperty(ref _tableData, value);
		}

		private string _presetsSettingsPath;
		public string PresetsSettingsPath
		{
			get => _presetsSettingsPath;
			set => SetProperty(ref _presetsSettingsPath, value);
		}

		/// <summary>
		/// The lists are cleared in place, so their references stay the same, and ViewType and
		/// Visible are left unchanged. PresetsViewModel calls this before re-reading presets from
		/// disk.
		/// </summary>
		public void Reset()
		{
			ListOfPresets.Clear();
			ListOfMatchingPresets.Clear();
			NewPresetName = string.Empty;
			PresetsSettingsPath = string.Empty;
			SelectedPreset = null;
			TableData = null;
			PresetId = 0;
		}
	}
}
