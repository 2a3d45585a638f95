/*
 * A DataGrid subclass that shows a DataTable whose cells hold control objects, and picks each
 * column's cell template from that column's type. OnApplyTemplate takes the inner grid and three
 * buttons from the control template. The reset button restores every editable cell to its default.
 * The load and save buttons send requests through the Messenger, carrying PresetId and the table.
 * Whether the buttons show depends on PresetId being non-zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalterex.WPF.Base;
using UI.Core.EventMessenger;
using UI.Core.Factory.Controls;

namespace NORBETRA.Configurator.DynamicTable
{
	[TemplatePart(Name = "DataGrid", Type = typeof(System.Windows.Controls.DataGrid))]
	[TemplatePart(Name = "ResetValues", Type = typeof(System.Windows.Controls.Button))]
	[TemplatePart(Name = "LoadPreset", Type = typeof(System.Windows.Controls.Button))]
	[TemplatePart(Name = "SavePreset", Type = typeof(System.Windows.Controls.Button))]
	public class DynamicTable : DataGrid
	{
		/// <summary>
		/// Binds two-way by default with a PropertyChanged trigger, so a plain binding writes back
		/// to the source on every change.
		/// </summary>
		public static readonly DependencyProperty DataTableProperty =
			DependencyProperty.Register("DataTable", typeof(DataTable), typeof(DynamicTable),
				new FrameworkPropertyMetadata
				{
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

		public static readonly DependencyProperty PresetIdProperty =
			DependencyProperty.Register("PresetId", typeof(int), typeof(DynamicTable),
				new FrameworkPropertyMetadata
				{
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

		private System.Windows.Controls.DataGrid _dataGridElement;

		/// <summary>
		/// Points the default style key at this type so that the DynamicTable style, which supplies
		/// the named template parts, is the one applied.
		/// </summary>
		static DynamicTable()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DynamicTable), new FrameworkPropertyMetadata(typeof(DynamicTable)));
		}

		public System.Windows.Controls.DataGrid DataGridElement
		{
			get => _dataGridElement;
			// A non-null grid gets the column handler attached and its ItemsSource bound to
			// DataTable.DefaultView, so DataTable must already be set when the template is
			// applied, or this throws.
			set
			{
				_dataGridElement = value;

				if (_dataGridElement == null)
				{
					return;
				}

				_dataGridElement.AutoGeneratingColumn += DataGridElement_AutoGeneratingColumn;

				_dataGridElement.ItemsSource = DataTable.DefaultView;
			}
		}

		public DataTable DataTable
		{
			get => (DataTable)GetValue(DataTableProperty);
			set => SetValue(DataTableProperty, value);
		}

		public int PresetId
		{
			get => (int)GetValue(PresetIdProperty);
			set => SetValue(PresetIdProperty, value);
		}

		private Button _resetValues;
		public Button ResetValues
		{
			get => _resetValues;
			set
			{
				if (_resetValues == value)
				{
					return;
				}

				if (value != null)
				{
					value.Command = new RelayCommand(OnPressReset);

					// Visibility is computed from PresetId at the moment the part is assigned; a
					// PresetId of 0 collapses the button, and any other value shows it.
					value.Visibility = PresetId != 0 ? Visibility.Visible : Visibility.Collapsed;
				}

				_resetValues = value;
			}
		}

		/// <summary>
		/// Resets every ControlBase cell to its default. The exact-type check skips
		/// TableLabelControl cells but not cells whose type derives from it. The success
		/// notification is sent even when the table has no rows.
		/// </summary>
		private void OnPressReset()
		{
			foreach (DataRow row in DataTable.Rows)
			{
				foreach (var value in row.ItemArray)
				{
					if (value is ControlBase control && value.GetType() != typeof(TableLabelControl))
					{
						control.Property.ResetToDefault();
					}
				}
			}

			Messenger.Instance.Send(UI.Core.Communication.Events.Notification.MessageNotificationEventArgs
				.Success(Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("notification.table_reset_success", defaultValue: "Table Reset successful")));
		}

		private Button _loadPreset;
		public Button LoadPreset
		{
			get => _loadPreset;
			set
			{
				if (_loadPreset == value)
				{
					return;
				}

				if (value != null)
				{
					value.Visibility = PresetId != 0 ? Visibility.Visible : Visibility.Collapsed;

					value.Command = new RelayCommand(OnLoadPreset);
				}
				
				_loadPreset = value;
			}
		}

		/// <summary>
		/// Only sends a load request. PresetsViewModel, which subscribes to
		/// PresetsMessageEventArgs, opens its dialog in load mode.
		/// </summary>
		private void OnLoadPreset()
		{
			Messenger.Instance.Send(UI.Core.Communication.Events.Presets.PresetsMessageEventArgs.LoadPreset(PresetId, DataTable));
		}

		private Button _savePreset;
		public Button SavePreset
		{
			get => _savePreset;
			set
			{
				if (_savePreset == value)
				{
					return;
				}

				if (value != null)
				{
					value.Visibility = PresetId != 0 ? Visibility.Visible : Visibility.Collapsed;

					value.Command = new RelayCommand(OnSavePreset);
				}

				_savePreset = value;
			}
		}

		private void OnSavePreset()
		{
			Messenger.Instance.Send(UI.Core.Communication.Events.Presets.PresetsMessageEventArgs.SavePreset(PresetId, DataTable));
		}

		private void DataGridElement_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			DataTemplate dataTemplate;

			if (!_templatesDictionary.TryGetValue(e.PropertyType, out var templateName))
			{
				dataTemplate = null;
			}
			else
			{
				dataTemplate = Resources.Contains(templateName) ? (DataTemplate)Resources[templateName] : null;
			}

			var dataGridTemplateColumn = new DataGridTemplateColumn
			{
				CellTemplate = dataTemplate,
				Header = new DynamicTableColumnHeader(e.Column.Header.ToString()),
				HeaderTemplate = e.Column.HeaderTemplate,
				HeaderStringFormat = e.Column.HeaderStringFormat,
				SortMemberPath = e.PropertyName
			};

			e.Column = dataGridTemplateColumn;
		}

		/// <summary>
		/// Matched by exact type, so a subclass of any listed control finds no template.
		/// </summary>
		private readonly Dictionary<Type, string> _templatesDictionary = new Dictionary<Type, string>
		{
			{typeof(IntegerUpDownControl), "IntegerUpDownTemplate"},
			{typeof(ComboBoxControl), "ComboBoxTemplate"},
			{typeof(StateSwitchControl), "StateSwitchTemplate"},
			{typeof(TextBoxControl), "TextBoxTemplate"},
			{typeof(StateSwitchMaskedControl), "StateSwitchMaskedTemplate"},
			{typeof(TextBoxMaskedControl), "TextBoxMaskedTemplate"},
			{typeof(DoubleUpDownControl), "DoubleUpDownTemplate"},
			{typeof(TableLabelControl), "TableLabelTemplate"},
			{typeof(UI.Core.Controls.PriorityControl), "PrioritySwitchTemplate"}
		};

		/// <summary>
		/// Each `as` cast yields null when the template lacks that part or the part is of another
		/// type. The grid setter ignores a null grid, and a null button only clears the backing
		/// field.
		/// </summary>
		public override void OnApplyTemplate()
		{
			DataGridElement = GetTemplateChild("DataGrid") as DataGrid;
			ResetValues = GetTemplateChild("ResetValues") as Button;
			LoadPreset = GetTemplateChild("LoadPreset") as Button;
			SavePreset = GetTemplateChild("SavePreset") as Button;
		}
	}
}
