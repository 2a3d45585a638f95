using System;
using System.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace NORBETRA.Configurator.DynamicTable
{
	/// <summary>
	/// The control a dynamic table cell shows: the value of its row at its column.
	/// </summary>
	public class DynamicTableCellConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is DataGridCell cell && cell.DataContext is DataRowView row ? row[cell.Column.SortMemberPath] : null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
