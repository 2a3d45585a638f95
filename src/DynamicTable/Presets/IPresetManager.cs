using System.Collections.Generic;
using System.Data;
using Configuration.Generator.Shared.XmlModels.Presets;

namespace NORBETRA.Configurator.DynamicTable.Presets
{
	public interface IPresetManager
	{
		void UpdateTableData(DataTable tableData, List<Cell> presetCells);
		bool TryGetParametersChanges(List<PresetParameterToChange> parametersToChange, out Dictionary<int, object> parametersChanges);
		Preset GeneratePreset(int presetId, DataTable tableData);
	}
}
