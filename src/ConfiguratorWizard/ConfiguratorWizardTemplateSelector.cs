/*
 * Picks the wizard page template from a ConfiguratorWizardViews value and, as it does, tells the
 * discovering service through the shared messenger to run or stop. Both offline views send Stop;
 * any other value, including an item that is not a ConfiguratorWizardViews, sends Run and gets the
 * home template. A null item sends nothing and falls back to the base selection.
 */
using System.Windows;
using System.Windows.Controls;
using UI.Core.Conventions;
using UI.Core.DiscoveringServices.Events;
using UI.Core.EventMessenger;

namespace NORBETRA.Configurator.ConfiguratorWizard
{
    public sealed class ConfiguratorWizardTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HomeDatatemplate { get; set; }

        public DataTemplate OfflineDatatemplate { get; set; }

        public DataTemplate OfflineGroupDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return base.SelectTemplate(null, container);

            switch (item as ConfiguratorWizardViews?)
            {
                case ConfiguratorWizardViews.Offline:
                    Messenger.Instance.Send(DiscoveringServiceStateEventArgs.Stop);
                    return OfflineDatatemplate;
                case ConfiguratorWizardViews.OfflineGroup:
                    Messenger.Instance.Send(DiscoveringServiceStateEventArgs.Stop);
                    return OfflineGroupDataTemplate;
                default:
                    Messenger.Instance.Send(DiscoveringServiceStateEventArgs.Run);
                    return HomeDatatemplate;
            }
        }
    }
}
