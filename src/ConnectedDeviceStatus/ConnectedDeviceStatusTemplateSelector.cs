/*
 * Picks the WPF data template that shows a device's connection state. A null item or a
 * ConfigurationType of NotSet, Online or Offline maps to the matching template property, and any
 * other value of the enum falls back to NotSetTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using UI.Core.Conventions;

namespace NORBETRA.Configurator.ConnectedDeviceStatus
{
	public class ConnectedDeviceStatusTemplateSelector : DataTemplateSelector
	{
		public DataTemplate NotSetTemplate { get; set; }
		public DataTemplate OnlineTemplate { get; set; }
		public DataTemplate OfflineTemplate { get; set; }
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item == null)
			{
				return NotSetTemplate;
			}
			// The cast is an unboxing conversion, so a non-null item of an unrelated type throws
			// InvalidCastException instead of reaching the default branch.
			switch ((ConfigurationType)item)
			{
				case ConfigurationType.NotSet:
					return NotSetTemplate;
				case ConfigurationType.Online:
					return OnlineTemplate;
				case ConfigurationType.Offline:
					return OfflineTemplate;
				default:
					return NotSetTemplate;
			}
		}
	}
}
