/*
 * Converts between a DataTable of control cells and stored Preset objects. GeneratePreset records
 * the row, column and string value of every non-label control, and UpdateTableData writes such
 * cells back by position. TryGetParametersChanges turns a preset's parameter list into a
 * dictionary keyed by id.
 */
using Configuration.Generator.Shared.XmlModels.Presets;
using System.Collections.Generic;
using System.Data;
using UI.Core.Factory.Controls;

namespace NORBETRA.Configurator.DynamicTable.Presets
{
	public class PresetManager : IPresetManager
	{
		public void UpdateTableData(DataTable tableData, List<Cell> presetCells)
		{
			if (presetCells == null)
			{
				return;
			}

			foreach (var presetCell in presetCells)
			{
				// Row and Column index the table directly, so a cell outside the table's bounds
				// throws. Cells that are not ControlBase are left untouched.
				if (tableData.Rows[presetCell.Row][presetCell.Column] is ControlBase controlBase)
				{
					controlBase.UpdateValue(presetCell.Value);
				}
			}
		}

		public bool TryGetParametersChanges(List<PresetParameterToChange> parametersToChange, out Dictionary<int, object> parametersChanges)
		{
			if (parametersToChange == null)
			{
				parametersChanges = null;

				return false;
			}

			var results = new Dictionary<int, object>();

			foreach (var parameterToChange in parametersToChange)
			{
				// The first entry for an id wins, so [5→A, 5→B] gives {5: A}. An empty list
				// returns true with an empty dictionary.
				if (!results.ContainsKey(parameterToChange.Id))
				{
					results.Add(parameterToChange.Id, parameterToChange.ToValue);
				}
			}

			parametersChanges = results;

			return true;
		}

		public Preset GeneratePreset(int presetId, DataTable tableData)
		{
			var result = new Preset()
			{
				Id = presetId,
				Cells = new List<Cell>()
			};

			for (var i = 0; i < tableData.Rows.Count; i++)
			{
				var row = tableData.Rows[i];

				for (var j = 0; j < row.ItemArray.Length; j++)
				{
					var value = row.ItemArray[j];

					if (value is ControlBase control && value.GetType() != typeof(TableLabelControl))
					{
						result.Cells.Add(new Cell
						{
							Row = i,
							Column = j,
							Value = control.Property.GetValue().ToString()
						});
					}
				}
			}

			return result;
		}
	}
}
