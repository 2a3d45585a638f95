// Stand-in for UI.Core's page visibility rule: a page with a visibility dependency is shown only while its parameter holds one of the listed values.
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Controls.Dependencies
{
    public interface IVisibilityDependence
    {
        void OnMenuItem(IVisibilityConfiguration configuration, MenuItem menuItem);
    }

    public class VisibilityDependence : IVisibilityDependence
    {
        public void OnMenuItem(IVisibilityConfiguration configuration, MenuItem menuItem)
        {
            VisibilityDependency dependency = configuration.VisibilityDependency;
            if (dependency == null || !PropertyVault.Default.Properties.TryGetValue(dependency.ParameterId, out DynamicPropertyBase property))
                return;
            string[] values = (dependency.Values ?? string.Empty).Split(',').Select(v => v.Trim()).ToArray();
            void Update() => menuItem.IsVisible = values.Contains(System.Convert.ToString(property.GetValue(), CultureInfo.InvariantCulture));
            property.PropertyChanged += (s, e) => Update();
            Update();
        }
    }
}
