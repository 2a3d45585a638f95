// Stand-in for UI.Core's control models: the choices shared by the selection controls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory.Controls.Models
{
    /// <summary>A control with a list of choices (from its collection configuration).</summary>
    public abstract class SelectionControlBase : ControlBase
    {
        protected SelectionControlBase(UiControl configuration, DynamicPropertyBase property) : base(configuration, property)
        {
            Collection = new ObservableCollection<SelectableDynamicPropertyBase<int>>(Choices(property?.ParameterId ?? 0, configuration?.CollectionConfiguration));
            if (property != null)
                property.PropertyChanged += (s, e) => OnPropertyChanged(nameof(SelectedItem));
        }

        public ObservableCollection<SelectableDynamicPropertyBase<int>> Collection { get; }

        /// <summary>The choice whose value the parameter holds; choosing one sets the parameter.</summary>
        public SelectableDynamicPropertyBase<int> SelectedItem
        {
            get => Collection.FirstOrDefault(c => Equals(System.Convert.ToString(c.Value), System.Convert.ToString(Property?.GetValue())));
            set
            {
                if (value != null)
                    Property?.SetValue(value.Value);
            }
        }

        internal static IEnumerable<SelectableDynamicPropertyBase<int>> Choices(int parameterId, CollectionConfiguration collection)
            => (collection?.CollectionItems ?? new List<CollectionItem>()).Select(item => new SelectableDynamicPropertyBase<int>(item.Text)
            {
                Key = parameterId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                CollectionName = collection.Name,
                Value = item.Value
            });
    }
}
